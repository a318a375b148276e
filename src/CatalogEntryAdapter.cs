/*
 * Turns CMS content into a catalog entry. A ContentAdapter built from the folder, taxonomy and tag
 * repositories maps the shared content fields first. Commerce data loaded for the same id and
 * language then adds prices, thumbnail and SKU, and a final pass adjusts string properties.
 */
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Mapping;

namespace Jallavik.Cms.Find
{
    public class CatalogEntryAdapter
    {
        private readonly ContentAdapter contentAdapter;

        public CatalogEntryAdapter(IJallavikFolderRepository folderRepository, IJallavikTaxonomyRepository taxonomyRepository, IJallavikTagRepository tagRepository)
        {
            contentAdapter = new ContentAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public CatalogEntry Adapt(ContentData contentData, CatalogEntry catalogEntry)
        {
            var content = contentAdapter.Adapt<CatalogEntry>(contentData, catalogEntry);
            var catalogEntryData = new Jallavik.Cms.Commerce.CatalogEntry().GetItemEdit(contentData.Id, contentData.LanguageId, false);
            catalogEntry.ListPrice = catalogEntryData.ListPrice;
            catalogEntry.SalePrice = catalogEntryData.SalePrice;
            catalogEntry.ThumbnailUrl = catalogEntryData.ImageThumbnail;
            catalogEntry.Sku = catalogEntryData.Sku;

            // Runs after every field is set, so the commerce values copied above are included in
            // the pass.
            FieldMappingUtility.AddEndCharacterToStringProperty(catalogEntry);
            return content;
        }
    }
}

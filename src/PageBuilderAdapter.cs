/*
 * Fills a page builder model with the shared content adapter. It then sets page-specific fields
 * and runs the string-field pass from the field mapping utility.
 */
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class PageBuilderAdapter
    {
        private readonly ContentAdapter contentAdapter;
        public PageBuilderAdapter(
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            IJallavikTagRepository tagRepository)
        {
            this.contentAdapter = new ContentAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public PageBuilder Adapt(ContentData contentData, PageBuilder page)
        {
            var pageBuilder = contentAdapter.Adapt(contentData, page);
            // Replaces the Body that the shared adapter filled from Html with the record's Text.
            // This must come after the shared Adapt call, or the shared step would overwrite it.
            pageBuilder.Body = contentData.Text;
            // Runs after Body is replaced, so it works on the final values.
            FieldMappingUtility.AddEndCharacterToStringProperty(pageBuilder);
            return pageBuilder;
        }
    }
}

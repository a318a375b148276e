/*
 * Handles catalog entries in a chain of content processors. Data that passes CanProcess goes
 * through the base class's custom type mapping, the adapter fills a CatalogEntry model from it,
 * and both go to Index. All other data, null included, goes to Next.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using CatalogEntry = Jallavik.Cms.Find.Models.CatalogEntry;
using System;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Processors
{
    public class ProductContentProcessor : IndexingContentProcessor
    {
        private readonly TypeMapper typeMapper;
        private readonly IndexMessageFactory messageFactory;
        private readonly CatalogEntryAdapter adapter;

        public ProductContentProcessor(IMessageEmitter emitter,
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            TypeMapper typeMapper,
            IJallavikTagRepository tagRepository) 
            : base(emitter, typeMapper)
        {
            this.typeMapper = typeMapper;
            messageFactory = new IndexMessageFactory();
            // The adapter uses the folder, taxonomy and tag repositories to fill the model.
            adapter = new CatalogEntryAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public override void Process(ContentData contentData)
        {
            if (IsProduct(contentData))
            {
                var mappedInstance = MapToCustomType(contentData);

                // If the mapping produced a CatalogEntry, that instance is filled; otherwise a new
                // one is, and the mapped result still goes to Index.
                var content = (mappedInstance as CatalogEntry) ?? new CatalogEntry();

                Adapt(contentData, content);

                Index(content, mappedInstance);
            }
            else
            {
                Next.Process(contentData);
            }
        }

        private CatalogEntry Adapt(ContentData contentData, CatalogEntry content)
        {
            return adapter.Adapt(contentData, content);
        }

        /// <summary>
        /// Gives the same answer as CanProcess.
        /// </summary>
        protected bool IsProduct(ContentData contentData)
        {
            return CanProcess(contentData);
        }

        /// <summary>
        /// All four conditions must hold: an XML configuration exists, its Id is above zero, the
        /// content type is CatalogEntry and the subtype is Content. An Id of 0 fails.
        /// </summary>
        protected bool CanProcess(ContentData contentData)
        {
            return contentData != null &&
                   contentData.XmlConfiguration != null &&
                   contentData.XmlConfiguration.Id > 0 &&
                contentData.Type == Convert.ToInt32(EkEnumeration.CMSContentType.CatalogEntry) &&
                   contentData.SubType == EkEnumeration.CMSContentSubtype.Content;
        }
    }
}

/*
 * Handles page-builder items in a chain of content processors. For CMS content with the
 * PageBuilderData subtype, the data goes through the base class's custom type mapping, the adapter
 * fills a PageBuilder model from it, and both go to Index. Any other data, null included, is
 * handed to Next.
 */
using System;
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;
using PageBuilder = Jallavik.Cms.Find.Models.PageBuilder;

namespace Jallavik.Cms.Find.Processors
{
    public class PageBuilderContentProcessor : IndexingContentProcessor
    {
        private readonly PageBuilderAdapter adapter;
        private readonly IndexMessageFactory messageFactory;

        public PageBuilderContentProcessor(IMessageEmitter emitter,
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            TypeMapper typeMapper,
            IJallavikTagRepository tagRepository) 
            : base(emitter, typeMapper)
        {
            messageFactory = new IndexMessageFactory();
            // The adapter uses the folder, taxonomy and tag repositories to fill the model.
            adapter = new PageBuilderAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public override void Process(ContentData contentData)
        {
            if (CanProcess(contentData))
            {
                var mappedInstance = MapToCustomType(contentData);

                // If the mapping returned a PageBuilder, that instance is filled in place;
                // otherwise a new model is filled. The mapped result is still passed to Index.
                var content = (mappedInstance as PageBuilder) ?? new PageBuilder();

                Adapt(contentData, content);

                Index(content, mappedInstance);
            }
            else
            {
                Next.Process(contentData);
            }
        }

        protected bool CanProcess(ContentData contentData)
        {
            return contentData != null &&
                contentData.Type == Convert.ToInt32(EkEnumeration.CMSContentType.Content) &&
                contentData.SubType == EkEnumeration.CMSContentSubtype.PageBuilderData;
        }

        private PageBuilder Adapt(ContentData contentData, PageBuilder page)
        {
            return adapter.Adapt(contentData, page);
        }
    }
}

/*
 * Treats any non-null item as unstructured content. The data goes through the base class's custom
 * type mapping, the adapter fills an UnstructuredContent model from it, and both go to Index. Only
 * null data is handed to Next.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using UnstructuredContent = Jallavik.Cms.Find.Models.UnstructuredContent;
using System;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Processors
{
    public class UnstructuredContentProcessor : IndexingContentProcessor
    {
        private readonly UnstructuredContentAdapter adapter;
        private readonly IndexMessageFactory messageFactory;

        public UnstructuredContentProcessor(IMessageEmitter emitter,
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            TypeMapper typeMapper,
            IJallavikTagRepository tagRepository) : base(emitter, typeMapper)
        {
            messageFactory = new IndexMessageFactory();
            adapter = new UnstructuredContentAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public override void Process(ContentData contentData)
        {
            if (CanProcess(contentData))
            {
                var mappedInstance = MapToCustomType(contentData);

                // A mapped UnstructuredContent is filled in place; otherwise a new one is, and the
                // mapped result still goes to Index.
                var content = (mappedInstance as UnstructuredContent) ?? new UnstructuredContent();

                Adapt(contentData, content);

                Index(content, mappedInstance);
            }
            else
            {
                Next.Process(contentData);
            }
        }

        /// <summary>
        /// Accepts everything except null, so processors for specific content must see it before
        /// this one in the chain.
        /// </summary>
        protected bool CanProcess(ContentData contentData)
        {
            return contentData != null;
        }

        private UnstructuredContent Adapt(ContentData contentData, UnstructuredContent content)
        {
            return adapter.Adapt(contentData, content);
        }
    }
}

/*
 * Handles Smart Form items in a chain of content processors. Data with an XML configuration whose
 * Id is above zero goes through the base class's custom type mapping, the adapter fills a
 * SmartForm model from it, and both go to Index. Other data, null included, goes to Next.
 */
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using SmartForm = Jallavik.Cms.Find.Models.SmartForm;
using System;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Processors
{
    public class SmartFormContentProcessor : IndexingContentProcessor
    {
        private readonly SmartFormAdapter adapter;
        private readonly TypeMapper typeMapper;
        private readonly IndexMessageFactory messageFactory;

        public SmartFormContentProcessor(IMessageEmitter indexingEmitter, 
            IJallavikFolderRepository folderRepository, 
            IJallavikTaxonomyRepository taxonomyRepository, 
            TypeMapper typeMapper,
            IJallavikTagRepository tagRepository) : base(indexingEmitter, typeMapper)
        {
            adapter = new SmartFormAdapter(folderRepository, taxonomyRepository, tagRepository);
            this.typeMapper = typeMapper;
            messageFactory = new IndexMessageFactory();
        }

        public override void Process(ContentData contentData)
        {
            if (CanProcess(contentData))
            {
                var mappedInstance = MapToCustomType(contentData);

                // A mapped SmartForm is filled in place; otherwise a new model is, and the mapped
                // result still goes to Index.
                var content = (mappedInstance as SmartForm) ?? new SmartForm();

                Adapt(contentData, content);

                Index(content, mappedInstance);
            }
            else
            {
                Next.Process(contentData);
            }
        }

        /// <summary>
        /// Content type and subtype are not checked, so a catalog entry with an XML configuration
        /// also passes here. Which processor gets it depends on their order in the chain.
        /// </summary>
        protected bool CanProcess(ContentData contentData)
        {
            return contentData != null &&
                contentData.XmlConfiguration != null &&
                contentData.XmlConfiguration.Id > 0;
        }

        private SmartForm Adapt(ContentData contentData, SmartForm smartForm)
        {
            return adapter.Adapt(contentData, smartForm);
        }
    }
}

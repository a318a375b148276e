using System;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Processors
{
    using Jallavik.Cms.Find.Models;
    /// <summary>
    /// Abstract base class for any indexing content processor.
    /// </summary>
    public abstract class IndexingContentProcessor : ContentProcessor
    {
        private readonly IMessageEmitter emitter;
        private readonly TypeMapper typeMapper;
        private readonly IndexMessageFactory messageFactory = new IndexMessageFactory();

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexingContentProcessor"/> class.
        /// </summary>
        /// <param name="emitter">The message emitter.</param>
        /// <param name="typeMapper">The type mapper.</param>
        internal IndexingContentProcessor(IMessageEmitter emitter, TypeMapper typeMapper)
        {
            // Both are stored without null checks; a null typeMapper fails only at the first
            // MapToCustomType call.
            this.emitter = emitter;
            this.typeMapper = typeMapper;
        }

        /// <summary>
        /// Gets the message emitter. The emitter is used for emitting index messages.
        /// </summary>
        protected IMessageEmitter Emitter
        {
            get { return emitter; }
        }

        /// <summary>
        /// Maps the provided Jallavik content to the corresponding custom type, if a mapping exists. 
        /// Note that if the mapped type is the same as the provided content, no mapping exists and 
        /// the provided content is returned. If no mapping exists for the provided content, then null 
        /// is returned.
        /// </summary>
        /// <param name="contentData">The Jallavik content to map.</param>
        /// <returns>A new instance of the custom model containing the mapped data of the provided content.</returns>
        protected object MapToCustomType(ContentData contentData)
        {
            // Stays null when no mapping accepts the content; any other exception from Map
            // propagates to the caller.
            object mapped = null;

            try
            {
                mapped = typeMapper.Map(contentData);
            }
            catch (MappingDoesNotExistException)
            {
                // There is no mapping for this content. Leave mapped value as null.
            }

            return mapped;
        }

        /// <summary>
        /// Indexes the specified content.
        /// </summary>
        /// <typeparam name="T">The type of the content.</typeparam>
        /// <param name="content">The content to index.</param>
        /// <param name="mappedContent">The mapped content.</param>
        protected void Index<T>(T content, object mappedContent) where T : Content
        {
            // if they didn't map it, do what we always did
            if (mappedContent == null)
            {
                EmitIndexMessage(content, ContentId.Create(content.Id, content.Language));
                return;
            }
            
            // they returned the same object (asset case) just do the same thing, no biggie.
            if (mappedContent == content)
            {
                // Indexed once, under the type-mapped id rather than the plain ContentId, and
                // Reference stays unset.
                EmitIndexMessage(mappedContent, TypeMappedContentId.Create(content.Id, content.Language));
                return;
            }


            // now we have a populated mapped content, and a Content. 
            DocumentReference reference = new DocumentReference();

            // Both ids come from the same Id and Language, so the Reference always names the
            // mapped document emitted below.
            TypeMappedContentId typeMappedId = TypeMappedContentId.Create(content.Id, content.Language);

            // the content is whats in find right now, it keeps the JallavikId FDS and the base, and now has a reference to the mappedcontent.
            reference.Id = typeMappedId.ToString();
            // The caller's content object is modified. Reference must be set before that object's
            // index message is emitted, so the indexed document carries the link.
            content.Reference = reference;

            // the mapped content is the 'custom' data, 
            EmitIndexMessage(mappedContent, typeMappedId);
            // One item yields two messages: the mapped document goes first, then the base content
            // holding the reference.
            EmitIndexMessage(content, ContentId.Create(content.Id, content.Language));
        }

        /// <summary>
        /// Emits the index message.
        /// </summary>
        /// <param name="document">The document to index.</param>
        /// <param name="identifier">The identifier for the document.</param>
        private void EmitIndexMessage(object document, ContentId identifier)
        {
            Emitter.Emit(messageFactory.IndexMessage(document, identifier));
        }
    }
}

/*
 * Turns content add, update and delete events into messages. Each method asks the content message
 * factory for the matching message and hands it straight to the emitter in the same call. The
 * methods are virtual, so a subclass can change when emission happens, as the delayed trigger
 * does.
 */
using Jallavik.Cms;
using Jallavik.Cms.Commerce;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers
{
    public class ContentChangeTrigger
    {
        private readonly IMessageEmitter messageEmitter;
        private readonly IContentMessageFactory messageFactory;

        public ContentChangeTrigger(IMessageEmitter messageEmitter, IContentMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;
            this.messageEmitter = messageEmitter;
        }

        /// <summary>
        /// Factory and emitter run synchronously here, so any exception they throw reaches the
        /// caller.
        /// </summary>
        public virtual void Add(ContentId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.ContentAddedMessage(identifier));
        }

        public virtual void Update(ContentId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.ContentUpdatedMessage(identifier));
        }

        public virtual void Delete(ContentId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.ContentDeletedMessage(identifier));
        }
    }
}

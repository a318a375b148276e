/*
 * Turns metadata add, update and delete events into messages. Each virtual method gets the
 * matching message for the identifier from the metadata message factory and emits it at once
 * through the emitter.
 */
using Jallavik.Cms;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers
{
    public class MetadataChangeTrigger
    {
        private readonly IMessageEmitter messageEmitter;
        private readonly IMetadataMessageFactory messageFactory;

        /// <summary>
        /// Both collaborators are stored as given with no check, so a null one only shows up when a
        /// method first emits.
        /// </summary>
        public MetadataChangeTrigger(IMessageEmitter messageEmitter, IMetadataMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;
            this.messageEmitter = messageEmitter;
        }

        public virtual void Add(MetadataId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.MetadataAddedMessage(identifier));
        }

        public virtual void Update(MetadataId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.MetadataUpdatedMessage(identifier));
        }

        public virtual void Delete(MetadataId identifier)
        {
            this.messageEmitter.Emit(this.messageFactory.MetadataDeletedMessage(identifier));
        }
    }
}

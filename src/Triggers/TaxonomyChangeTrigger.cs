/*
 * Turns taxonomy category add, update and delete events into messages built by the taxonomy
 * message factory and emits each one at once. Its methods are not virtual, so a subclass cannot
 * defer emission the way the delayed content trigger does.
 */
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers
{
    public class TaxonomyChangeTrigger {

        private readonly IMessageEmitter messageEmitter;
        private readonly ITaxonomyMessageFactory messageFactory;

        public TaxonomyChangeTrigger(IMessageEmitter messageEmitter, ITaxonomyMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;
            this.messageEmitter = messageEmitter;
        }

        public void Add(TaxonomyId category)
        {
            this.messageEmitter.Emit(this.messageFactory.TaxonomyAddedMessage(category));
        }

        public void Update(TaxonomyId category)
        {
            this.messageEmitter.Emit(this.messageFactory.TaxonomyUpdatedMessage(category));
        }

        public void Delete(TaxonomyId category)
        {
            this.messageEmitter.Emit(this.messageFactory.TaxonomyDeletedMessage(category));
        }
    }
}

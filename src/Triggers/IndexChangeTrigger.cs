/*
 * Emits a single remove-all message, built by the index message factory, through the indexing
 * emitter. Unlike the other triggers, its method takes no identifier.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers {
    public class IndexChangeTrigger {
        private readonly IMessageEmitter indexingEmitter;
        private readonly IIndexMessageFactory messageFactory;

        public IndexChangeTrigger(IMessageEmitter indexingEmitter, IIndexMessageFactory messageFactory) {
            this.indexingEmitter = indexingEmitter;
            this.messageFactory = messageFactory;
        }

        public void RemoveAll() {
            this.indexingEmitter.Emit(this.messageFactory.RemoveAllMessage());
        }
    }
}

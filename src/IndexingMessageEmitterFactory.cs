/*
 * Makes emitters that write to the in-memory queue named "indexing". The queue comes from a store
 * tied to the current AppDomain.
 */
using Jallavik.Messaging;
using Jallavik.Messaging.InMemory;
using System;

namespace Jallavik.Cms.Find
{
    public class IndexingMessageEmitterFactory : IIndexingMessageEmitterFactory
    {
        private readonly InMemoryQueueStore queueStore;

        public IndexingMessageEmitterFactory()
        {
            this.queueStore = new InMemoryQueueStore(AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Each call returns a new emitter over the store's "indexing" queue.
        /// </summary>
        public IMessageEmitter Create()
        {
            return new InMemoryMessageEmitter(this.queueStore.Get("indexing"));
        }
    }
}

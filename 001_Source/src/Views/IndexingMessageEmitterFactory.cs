using Jallavik.Messaging;
using Jallavik.Messaging.InMemory;
using System;
using System.Collections.Concurrent;

namespace Jallavik.Cms.Find
{
    public class IndexingMessageEmitterFactory : IIndexingMessageEmitterFactory
    {
        private readonly InMemoryQueueStore queueStore;

        public IndexingMessageEmitterFactory()
        {
            this.queueStore = new InMemoryQueueStore(AppDomain.CurrentDomain);
        }

        public IMessageEmitter Create()
        {
            return new InMemoryMessageEmitter((BlockingCollection<object>)this.queueStore.Get("indexing"));
        }
    }
}

/*
 * Makes emitters that write to the in-memory queue named "modification". The queue comes from a
 * store tied to the current AppDomain.
 */
using Jallavik.Messaging;
using Jallavik.Messaging.InMemory;
using System;

namespace Jallavik.Cms.Find
{
    public class ModificationMessageEmitterFactory : IModificationMessageEmitterFactory
    {
        private readonly InMemoryQueueStore queueStore;

        public ModificationMessageEmitterFactory()
        {
            this.queueStore = new InMemoryQueueStore(AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Each call returns a new emitter over the store's "modification" queue.
        /// </summary>
        public IMessageEmitter Create()
        {
            return new InMemoryMessageEmitter(this.queueStore.Get("modification"));
        }
    }
}

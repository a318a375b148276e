/*
 * Sets up in-process search indexing: Configure registers one indexing handler for index, remove
 * and remove-all messages, adds a Timestamp field convention when a search client is set, and adds
 * to the builder a receiver that reads the "indexing" in-memory queue. The receiver dispatches
 * each message through the same Registry the handlers were put into. FindClient and
 * DocumentRepositoryFactory must be assigned before Configure runs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using EPiServer.Find.ClientConventions;
using Jallavik.Cms.Find.Indexing;
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Messaging;
using Jallavik.Messaging.InMemory;
using EPiServer.Find;

namespace Jallavik.Cms.Find.Messaging
{
    public class FindIndexingApplicationDirector
    {
        public FindIndexingApplicationDirector()
        {
            // Defaults to a no-op logger so the log calls below need no null check; callers may
            // replace it.
            Logger = new NullLogger();
            Registry = new MessageHandlerRegistry();
        }

        public ILogger Logger { get; set; }

        public MessageHandlerRegistry Registry { get; private set; }

        public IClient FindClient { get; set; }

        public Func<IClient, IDocumentRepository> DocumentRepositoryFactory { get; set; }

        public virtual void Configure(MessagingApplicationBuilder appBuilder)
        {
            // Handlers are registered first; the receiver built later dispatches through this same
            // Registry instance.
            RegisterMessageHandlers();

            // FindClient may be null: the convention step is skipped, but null is still passed to
            // DocumentRepositoryFactory.
            if (FindClient != null)
            {
                // index Timestamp field for all classes that inherit from object (i.e. all)
                FindClient.Conventions.ForInstancesOf<object>()
                    .IncludeField(o => o.Timestamp());
            }

            appBuilder.Add(CreateIndexingMessageReceiver());
        }

        private IMessageReceiver CreateIndexingMessageReceiver()
        {
            Logger.Information("FindMessaging", "CreateIndexingMessageReceiver", "");
            return CreateMessageReceiver(GetIndexingQueue());
        }

        private BlockingCollection<object> GetIndexingQueue()
        {
            Logger.Information("FindMessaging", "GetIndexingQueue", "");
            var queue = GetQueue("indexing");
            Logger.Information("FindMessaging", "GetIndexingQueue", "queue-hashcode=" + queue.GetHashCode());
            return queue;
        }

        private BlockingCollection<object> GetQueue(String queueName)
        {
            Logger.Information("FindMessaging", "GetQueue", "queue[" + queueName + "]");
            // A new store is created on each call, keyed by the current AppDomain, and asked for
            // the queue by name.
            return new InMemoryQueueStore(AppDomain.CurrentDomain).Get(queueName);
        }

        private IMessageReceiver CreateMessageReceiver(BlockingCollection<object> queue)
        {
            // Logging the hash code lets the same queue instance be matched across log lines.
            Logger.Information("FindMessaging", "CreateMessageReceiver", "queue-hashcode=" + queue.GetHashCode());
            return new InMemoryMessageReceiver(new FanOutMessageDispatcher(Registry), queue);
        }

        private IMessageEmitter CreateIndexingMessageEmitter()
        {
            Logger.Information("FindMessaging", "CreateIndexingMessageEmitter", "");
            return new IndexingMessageEmitterFactory().Create();
        }

        private void RegisterMessageHandlers()
        {
            Logger.Information("FindMessaging", "RegisterMessageHandlers", "");
            var messageEmitter = CreateIndexingMessageEmitter();
            // DocumentRepositoryFactory is invoked here without a null check, so Configure fails
            // if it is unset.
            var indexingHandler = new DefaultIndexingHandler(Logger, DocumentRepositoryFactory(FindClient), messageEmitter);
            // One handler instance serves all three message types.
            Registry.Register<IndexMessage>(indexingHandler);
            Registry.Register<RemoveMessage>(indexingHandler);
            Registry.Register<RemoveAllMessage>(indexingHandler);
        }
    }

    [ExcludeFromCodeCoverage]
    internal class NullLogger : ILogger
    {
        public void Error(string cls, string method, string message)
        {
        }

        public void Error(Exception exception)
        {
        }

        public void Warning(string cls, string method, string message)
        {
        }

        public void Information(string cls, string method, string message)
        {
        }

        public void Verbose(string cls, string method, string message)
        {
        }
    }
}

// Stand-in for the Jallavik messaging library (Jallavik.Messaging.InMemory): named queues per AppDomain, emitter, background receiver.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Jallavik.Messaging.InMemory
{
    public class InMemoryQueueStore
    {
        private const string Key = "Jallavik.Messaging.InMemory.Queues";
        private static readonly object Gate = new object();
        private readonly AppDomain domain;

        public InMemoryQueueStore(AppDomain domain)
        {
            this.domain = domain;
        }

        public BlockingCollection<object> Get(string name)
        {
            lock (Gate)
            {
                var queues = domain.GetData(Key) as ConcurrentDictionary<string, BlockingCollection<object>>;
                if (queues == null)
                {
                    domain.SetData(Key, queues = new ConcurrentDictionary<string, BlockingCollection<object>>());
                }
                return queues.GetOrAdd(name, n => new BlockingCollection<object>());
            }
        }
    }

    public class InMemoryMessageEmitter : IMessageEmitter
    {
        private readonly BlockingCollection<object> queue;

        public InMemoryMessageEmitter(BlockingCollection<object> queue)
        {
            this.queue = queue;
        }

        public void Emit(object message)
        {
            queue.Add(message);
        }
    }

    public class InMemoryMessageReceiver : IMessageReceiver
    {
        // One consumer per queue: a receiver started later (a new start of the application) takes the queue over.
        private static readonly Dictionary<BlockingCollection<object>, InMemoryMessageReceiver> Consumers = new Dictionary<BlockingCollection<object>, InMemoryMessageReceiver>();
        private readonly IMessageDispatcher dispatcher;
        private readonly BlockingCollection<object> queue;
        private volatile bool running;
        private Thread thread;

        public InMemoryMessageReceiver(IMessageDispatcher dispatcher, BlockingCollection<object> queue)
        {
            this.dispatcher = dispatcher;
            this.queue = queue;
        }

        public void Start()
        {
            if (running)
            {
                return;
            }
            lock (Consumers)
            {
                if (Consumers.TryGetValue(queue, out var previous))
                {
                    previous.Stop();
                }
                Consumers[queue] = this;
                running = true;
            }
            thread = new Thread(Run) { IsBackground = true, Name = "InMemoryMessageReceiver" };
            thread.Start();
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            thread.Join();
            lock (Consumers)
            {
                if (Consumers.TryGetValue(queue, out var current) && current == this)
                {
                    Consumers.Remove(queue);
                }
            }
        }

        private void Run()
        {
            while (running)
            {
                if (!queue.TryTake(out var message, 50))
                {
                    continue;
                }
                try
                {
                    dispatcher.Dispatch(message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Handling " + message.GetType().Name + " failed: " + e);
                }
            }
        }
    }
}

// Stand-in for the Jallavik messaging library (Jallavik.Messaging): handler registry, fan-out dispatcher, application builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Messaging
{
    public interface IMessageEmitter
    {
        void Emit(object message);
    }

    public interface IMessageHandler<T>
    {
        void Handle(T message);
    }

    public interface IMessageDispatcher
    {
        void Dispatch(object message);
    }

    public interface IMessageReceiver
    {
        void Start();
    }

    public class MessageHandlerRegistry
    {
        private readonly Dictionary<Type, List<Action<object>>> handlers = new Dictionary<Type, List<Action<object>>>();

        public void Register<T>(IMessageHandler<T> handler)
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(typeof(T), out var list))
                {
                    handlers[typeof(T)] = list = new List<Action<object>>();
                }
                list.Add(m => handler.Handle((T)m));
            }
        }

        internal List<Action<object>> For(Type type)
        {
            lock (handlers)
            {
                return handlers.TryGetValue(type, out var list) ? list.ToList() : new List<Action<object>>();
            }
        }
    }

    public class FanOutMessageDispatcher : IMessageDispatcher
    {
        private readonly MessageHandlerRegistry registry;

        public FanOutMessageDispatcher(MessageHandlerRegistry registry)
        {
            this.registry = registry;
        }

        public void Dispatch(object message)
        {
            foreach (var handle in registry.For(message.GetType()))
            {
                handle(message);
            }
        }
    }

    public class MessagingApplicationBuilder
    {
        private readonly List<IMessageReceiver> receivers = new List<IMessageReceiver>();

        public void Add(IMessageReceiver receiver)
        {
            receivers.Add(receiver);
        }

        public void Start()
        {
            receivers.ForEach(r => r.Start());
        }
    }
}

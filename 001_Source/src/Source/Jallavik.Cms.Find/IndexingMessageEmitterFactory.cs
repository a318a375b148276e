using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;
using Jallavik.Messaging.Argument;
using Jallavik.Messaging.Direct;
using Jallavik.Messaging.Durable;

namespace Jallavik.Cms.Find
{
    public interface IIndexingMessageEmitterFactory
    {
        IMessageEmitter Create();
    }
}

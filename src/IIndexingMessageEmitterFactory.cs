/*
 * Creates the emitter that indexing messages are sent through.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find
{
    public interface IIndexingMessageEmitterFactory
    {
        IMessageEmitter Create();
    }
}

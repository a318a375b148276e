/*
 * Wraps a ContentId in a new added, updated or deleted content message. Each call creates a fresh
 * message holding the given identifier.
 */
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Messages
{
    public class ContentMessageFactory : IContentMessageFactory
    {
        public ContentAddedMessage ContentAddedMessage(ContentId identifier)
        {
            return new ContentAddedMessage { Content = identifier };
        }

        public ContentUpdatedMessage ContentUpdatedMessage(ContentId identifier)
        {
            return new ContentUpdatedMessage { Content = identifier };
        }

        public ContentDeletedMessage ContentDeletedMessage(ContentId identifier)
        {
            return new ContentDeletedMessage { Content = identifier };
        }
    }
}

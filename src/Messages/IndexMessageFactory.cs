/*
 * Creates the indexing messages: index a document under a ContentId, remove one document by its
 * reference, or remove everything.
 */
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Messages
{
    public class IndexMessageFactory : IIndexMessageFactory
    {
        public IndexMessage IndexMessage(object document, ContentId identifier)
        {
            return new IndexMessage(document, identifier);
        }

        public RemoveMessage RemoveMessage(DocumentReference documentReference)
        {
            return new RemoveMessage(documentReference);
        }

        public RemoveAllMessage RemoveAllMessage()
        {
            return new RemoveAllMessage();
        }
    }
}

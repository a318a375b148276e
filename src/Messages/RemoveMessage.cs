/*
 * Message naming one document, by its reference, to remove.
 */
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Messages
{
    public class RemoveMessage
    {
        public RemoveMessage(DocumentReference document)
        {
            Document = document;
        }

        public DocumentReference Document { get; set; }
    }
}

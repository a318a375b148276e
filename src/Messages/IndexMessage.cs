/*
 * Pairs a document object to index with the ContentId it belongs to.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class IndexMessage
    {
        public IndexMessage(object document, ContentId id)
        {
            Document = document;
            Id = id;
        }

        public object Document { get; set; }

        public ContentId Id { get; set; }
    }
}

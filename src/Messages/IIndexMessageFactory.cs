using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Messages
{
    /// <summary>
    /// An index request pairs a document body with its content id. Removal is either by document
    /// reference or of everything, and RemoveAllMessage carries no data.
    /// </summary>
    public interface IIndexMessageFactory
    {
        /// <summary>
        /// Creates an index request.
        /// </summary>
        /// <param name="document">The document body.</param>
        /// <param name="identifier">The content related to the document.</param>
        /// <returns>The message to work on.</returns>
        IndexMessage IndexMessage(object document, ContentId identifier);

        /// <summary>
        /// Creates a remove all request.
        /// </summary>
        /// <returns>The message to work on.</returns>
        RemoveAllMessage RemoveAllMessage();

        /// <summary>
        /// Creates a remove request.
        /// </summary>
        /// <param name="documentReference">The document to remove.</param>
        /// <returns>The message to work on.</returns>
        RemoveMessage RemoveMessage(DocumentReference documentReference);
    }
}

namespace Jallavik.Cms.Find.Messages
{
    /// <summary>
    /// Wraps a content id in the added, updated or deleted message. The message type alone tells
    /// handlers which change happened.
    /// </summary>
    public interface IContentMessageFactory
    {
        /// <summary>
        /// Creates a message for an added content.
        /// </summary>
        /// <param name="identifier">The content.</param>
        /// <returns>The message to work on.</returns>
        ContentAddedMessage ContentAddedMessage(ContentId identifier);

        /// <summary>
        /// Creates a message for an updated content.
        /// </summary>
        /// <param name="identifier">The content.</param>
        /// <returns>The message to work on.</returns>
        ContentUpdatedMessage ContentUpdatedMessage(ContentId identifier);

        /// <summary>
        /// Creates a message for a deleted content.
        /// </summary>
        /// <param name="identifier">The content.</param>
        /// <returns>The message to work on.</returns>
        ContentDeletedMessage ContentDeletedMessage(ContentId identifier);
    }
}

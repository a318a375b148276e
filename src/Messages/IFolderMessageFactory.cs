namespace Jallavik.Cms.Find.Messages
{
    /// <summary>
    /// Builds one message for each kind of folder change. Copy is the only message with two ids,
    /// and FolderModificationHandler acts only on its destination. Added, updated, moved and
    /// deleted all crawl the folder's content.
    /// </summary>
    public interface IFolderMessageFactory
    {
        /// <summary>
        /// Creates a message for an added folder.
        /// </summary>
        /// <param name="identifier">The folder.</param>
        /// <returns>The message to work on.</returns>
        FolderAddedMessage FolderAddedMessage(FolderId identifier);

        /// <summary>
        /// Creates a message for an updated folder.
        /// </summary>
        /// <param name="identifier">The folder.</param>
        /// <returns>The message to work on.</returns>
        FolderUpdatedMessage FolderUpdatedMessage(FolderId identifier);

        /// <summary>
        /// Creates a message for an copied folder.
        /// </summary>
        /// <param name="sourceIdentifier">The source folder.</param>
        /// <param name="destinationIdentifier">The destination folder.</param>
        /// <returns>The message to work on.</returns>
        FolderCopiedMessage FolderCopiedMessage(FolderId sourceIdentifier, FolderId destinationIdentifier);

        /// <summary>
        /// Creates a message for an moved folder.
        /// </summary>
        /// <param name="identifier">The folder.</param>
        /// <returns>The message to work on.</returns>
        FolderMovedMessage FolderMovedMessage(FolderId identifier);

        /// <summary>
        /// Creates a message for a deleted folder.
        /// </summary>
        /// <param name="identifier">The folder.</param>
        /// <returns>The message to work on.</returns>
        FolderDeletedMessage FolderDeletedMessage(FolderId identifier);
    }
}

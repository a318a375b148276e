namespace Jallavik.Cms.Find.Messages
{
    /// <summary>
    /// Builds metadata change messages. MetadataModificationHandler re-indexes everything for
    /// updated and deleted messages and does nothing for added ones, so adding metadata leaves the
    /// index unchanged.
    /// </summary>
    public interface IMetadataMessageFactory
    {
        /// <summary>
        /// Creates a message for an added metadata.
        /// </summary>
        /// <param name="identifier">The metadata.</param>
        /// <returns>The message to work on.</returns>
        MetadataAddedMessage MetadataAddedMessage(MetadataId identifier);

        /// <summary>
        /// Creates a message for an updated metadata.
        /// </summary>
        /// <param name="identifier">The metadata.</param>
        /// <returns>The message to work on.</returns>
        MetadataUpdatedMessage MetadataUpdatedMessage(MetadataId identifier);

        /// <summary>
        /// Creates a message for a deleted metadata.
        /// </summary>
        /// <param name="identifier">The metadata.</param>
        /// <returns>The message to work on.</returns>
        MetadataDeletedMessage MetadataDeletedMessage(MetadataId identifier);
    }
}

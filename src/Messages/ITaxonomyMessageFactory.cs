using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find.Messages
{
    /// <summary>
    /// Builds category change messages. TaxonomyUpdatedModificationHandler handles only added and
    /// updated messages, and skips added categories whose ids are zero or below.
    /// </summary>
    public interface ITaxonomyMessageFactory
    {
        /// <summary>
        /// Creates a message for an added category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The message to work on.</returns>
        TaxonomyAddedMessage TaxonomyAddedMessage(TaxonomyId category);

        /// <summary>
        /// Creates a message for an updated category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The message to work on.</returns>
        TaxonomyUpdatedMessage TaxonomyUpdatedMessage(TaxonomyId category);

        /// <summary>
        /// Creates a message for a deleted category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The message to work on.</returns>
        TaxonomyDeletedMessage TaxonomyDeletedMessage(TaxonomyId category);
    }
}

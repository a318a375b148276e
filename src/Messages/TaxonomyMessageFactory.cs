/*
 * Wraps a TaxonomyId in a new added, updated or deleted taxonomy message. Each call creates a
 * fresh message around the given category identifier.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TaxonomyMessageFactory : ITaxonomyMessageFactory
    {
        public TaxonomyAddedMessage TaxonomyAddedMessage(TaxonomyId categoryIdentifier)
        {
            return new TaxonomyAddedMessage { Category = categoryIdentifier };
        }

        public TaxonomyUpdatedMessage TaxonomyUpdatedMessage(TaxonomyId categoryIdentifier)
        {
            return new TaxonomyUpdatedMessage { Category = categoryIdentifier };
        }

        public TaxonomyDeletedMessage TaxonomyDeletedMessage(TaxonomyId categoryIdentifier)
        {
            return new TaxonomyDeletedMessage { Category = categoryIdentifier };
        }
    }
}

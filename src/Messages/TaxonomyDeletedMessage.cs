/*
 * Taxonomy message sent when a category is deleted.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TaxonomyDeletedMessage : TaxonomyMessage
    {
    }
}

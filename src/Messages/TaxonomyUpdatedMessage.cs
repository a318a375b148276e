/*
 * Taxonomy message sent when a category is updated.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TaxonomyUpdatedMessage : TaxonomyMessage
    {
    }
}

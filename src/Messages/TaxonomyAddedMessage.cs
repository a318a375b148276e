/*
 * Taxonomy message sent when a category is added.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TaxonomyAddedMessage : TaxonomyMessage
    {
    }
}

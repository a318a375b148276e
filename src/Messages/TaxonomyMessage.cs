/*
 * Base for taxonomy messages, carrying the affected category's id.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TaxonomyMessage
    {
        public TaxonomyId Category { get; set; }
    }
}

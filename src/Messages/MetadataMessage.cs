/*
 * Base for metadata messages, carrying the affected MetadataId.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class MetadataMessage
    {
        public MetadataId Metadata { get; set; }
    }
}

/*
 * Metadata message sent when metadata is updated.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class MetadataUpdatedMessage : MetadataMessage
    {
    }
}

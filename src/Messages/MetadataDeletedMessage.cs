/*
 * Metadata message sent when metadata is deleted.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class MetadataDeletedMessage : MetadataMessage
    {
    }
}

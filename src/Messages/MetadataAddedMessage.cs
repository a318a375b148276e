/*
 * Metadata message sent when metadata is added.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class MetadataAddedMessage : MetadataMessage
    {
    }
}

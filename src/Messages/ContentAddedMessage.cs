/*
 * Content message sent when a content item is added.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class ContentAddedMessage : ContentMessage
    {
    }
}

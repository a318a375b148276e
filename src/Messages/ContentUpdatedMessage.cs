/*
 * Content message sent when a content item is updated.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class ContentUpdatedMessage : ContentMessage
    {
    }
}

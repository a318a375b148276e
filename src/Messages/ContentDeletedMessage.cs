/*
 * Content message sent when a content item is deleted.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class ContentDeletedMessage : ContentMessage
    {
    }
}

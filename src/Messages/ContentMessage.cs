/*
 * Base for content messages, carrying the affected item's ContentId.
 */
namespace Jallavik.Cms.Find.Messages
{
    public abstract class ContentMessage
    {
        public ContentId Content { get; set; }
    }
}

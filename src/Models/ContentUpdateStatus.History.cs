/*
 * Partial class part that adds a content id, a language id and a free-text status string.
 */
namespace Jallavik.Cms.Find.Models
{
    public partial class ContentUpdateStatus
    {
        public long ContentId { get; set; }
        public int LanguageId { get; set; }
        public string Status { get; set; }
    }
}

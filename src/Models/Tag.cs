/*
 * Tag record holding a numeric id, its text and a language id.
 */
namespace Jallavik.Cms.Find.Models
{
    public class Tag
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public int LanguageId { get; set; }
    }
}

namespace Jallavik.Cms.Find.Models
{
    public class ContentUpdateStatus
    {
        public long ContentId { get; set; }
        public int LanguageId { get; set; }
        public string Status { get; set; }
    }
}

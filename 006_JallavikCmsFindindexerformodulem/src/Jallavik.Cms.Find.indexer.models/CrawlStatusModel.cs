namespace Jallavik.Cms.Find.Models
{
    public class CrawlStatusModel
    {
        public enum CrawlStatus
        {
            Pending,
            Done
        }

        public string Status { get; set; }
        public string Progress { get; set; }
    }
}

/*
 * Adds a nested CrawlStatus enum of Pending, Done and Crawling, while Status and Progress
 * themselves are stored as strings.
 */
namespace Jallavik.Cms.Find.Models
{
    public partial class CrawlStatusModel
    {
        public enum CrawlStatus
        {
            Pending,
            Done,
            Crawling
        }

        public string Status { get; set; }
        public string Progress { get; set; }
    }
}

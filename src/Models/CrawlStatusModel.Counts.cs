/*
 * Crawl progress figures: total contents, how many are done, and the percentage; nothing here
 * computes one from the others.
 */
using Jallavik.Cms.Find.Messages;
using System.Xml.Serialization;

namespace Jallavik.Cms.Find.Models
{
    public partial class CrawlStatusModel
    {
        public CrawlStatusModel()
        {
        }

        public int TotalContents { get; set; }

        public int TotalContentsDone { get; set; }

        public double PercentComplete { get; set; }
    }
}

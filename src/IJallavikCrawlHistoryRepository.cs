/*
 * Stores a crawl's content count and reports current crawl progress.
 */
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public interface IJallavikCrawlHistoryRepository
    {
        void Save(int contentCount);

        CrawlStatusModel GetCurrentStatus();
    }
}

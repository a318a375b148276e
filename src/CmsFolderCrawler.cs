/*
 * Starts a folder crawl by returning a new builder already set to begin at the given folder.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class CmsFolderCrawler
    {
        public FolderCrawlBuilder Crawl(FolderId id)
        {
            return new FolderCrawlBuilder().StartAt(id);
        }
    }
}

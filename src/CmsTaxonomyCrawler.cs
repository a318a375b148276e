/*
 * Hands out a taxonomy crawl builder preset to a start category; the caller adds traversal
 * functions and handlers, then calls Start.
 */
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find
{
    public class CmsTaxonomyCrawler
    {
        public TaxonomyCrawlBuilder Crawl(TaxonomyId category)
        {
            return new TaxonomyCrawlBuilder()
                .StartAt(category);
        }
    }
}

/*
 * Reads content back from the search index by category. It pages through the results lazily, ten
 * at a time, yielding each item as it goes.
 */
using EPiServer.Find;
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Models = Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    [ExcludeFromCodeCoverage]
    public class FindContentRepository : IFindContentRepository
    {
        private readonly IClient client;
        private readonly ILogger logger;
        private const int PageSize = 10;

        public FindContentRepository(
            IClient client,
            ILogger logger)
        {
            this.client = client;
            this.logger = logger;
        }

        /// <summary>
        /// It is an iterator, so no query runs until the caller enumerates the result. Stopping
        /// early skips the remaining pages. Paging stops after the first page that has fewer than
        /// ten hits. For example, 25 hits are fetched as 10, 10 and 5. Exactly 20 hits take a third
        /// request that returns nothing.
        /// </summary>
        public IEnumerable<Models.Content> GetByCategory(TaxonomyId identifier)
        {
            var query = client.Search<Models.Content>()
                .Filter(x => x.Categories.MatchItem(c => c.Id.Match(identifier.Id.ToString())));

            SearchResults<Models.Content> result;
            var page = 0;
            do
            {
                result = query.Skip(page * PageSize).Take(PageSize).GetResult();
                foreach (var item in result)
                {
                    yield return item;
                }
                page++;
            } while (result.Count() == PageSize);
        }
    }
}

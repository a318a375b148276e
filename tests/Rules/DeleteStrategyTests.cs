// The delete strategies keep what OnBeforeDelete found in a list that every request shares, until OnAfterDelete sends it on.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jallavik.Cms.Extensibility;
    using Jallavik.Cms.Find.Messages;
    using Jallavik.Cms.Find.Strategies;
    using Jallavik.Cms.Find.Triggers;
    using Xunit;

    public class DeleteStrategyTests
    {
        /// <summary>
        /// Only GetLibraryItemsByIds is expected. It turns each id into a ContentData with that id
        /// in language 1033, and the other members throw.
        /// </summary>
        private class LibraryItems : IJallavikContentRepository
        {
            public IEnumerable<ContentData> GetLibraryItemsByIds(IEnumerable<long> libraryIds) => libraryIds.Select(id => new ContentData { Id = id, LanguageId = 1033 }).ToList();

            public ContentData Get(ContentId identifier) => throw new NotSupportedException();

            public List<ContentData> Get(long contentId) => throw new NotSupportedException();

            public IEnumerable<ContentData> GetByFolder(FolderId identifier) => throw new NotSupportedException();

            public IEnumerable<ContentData> GetByCategory(TaxonomyId identifier) => throw new NotSupportedException();

            public ContentData GetLibraryContentByContentId(string contentId, int languageId) => throw new NotSupportedException();

            public IEnumerable<ContentData> GetLibraryByFolder(FolderId identifier) => throw new NotSupportedException();
        }

        [Fact]
        public void DeletesInConcurrentRequestsAllReachTheTrigger()
        {
            var emitter = new RecordingEmitter();
            var trigger = new ContentChangeTrigger(emitter, new ContentMessageFactory());
            var content = new FindContentStrategy(trigger, null);
            var entry = new FindCatalogEntryStrategy(trigger, null);
            var library = new FindLibraryStrategy(trigger, new LibraryItems());
            // Sets ContentLanguage on the event args' existing RequestInformation through a nested
            // initializer.
            var request = new CmsEventArgs { RequestInformation = { ContentLanguage = 1033 } };

            // Runs ids 1 to 20000, since the upper bound is exclusive, in parallel, each through a
            // before/after delete pair on all three strategies. The expected count of 60000 is 3 ×
            // 20000, one message per pair, so a message lost or doubled between the paired calls
            // would change it.
            Parallel.For(1, 20001, id =>
            {
                content.OnBeforeDeleteContent(id, request);
                content.OnAfterDeleteContent(id, request);
                entry.OnBeforeDelete(id, request);
                entry.OnAfterDelete(id, request);
                library.OnBeforeDelete(id, request);
                library.OnAfterDelete(id, request);
            });

            Assert.Equal(60000, emitter.Messages.Count);
        }
    }
}

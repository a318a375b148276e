// The folder and taxonomy crawl builders, started through the crawlers the handlers use.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System.Collections.Generic;
    using Jallavik.Cms.Find.Messages;
    using Xunit;

    public class CrawlBuilderTests
    {
        [Fact]
        public void FolderCrawlHandlesTheStartFoldersContentThenItsChildFolders()
        {
            var visited = new List<string>();

            // From folder 7 the content traversal yields ids "71" and "72", both in language 1033,
            // and the folder traversal yields folder 70.
            new CmsFolderCrawler().Crawl(new FolderId(7))
                .TraverseContentWith(f => new[] { ContentId.Create(f + "1", 1033), ContentId.Create(f + "2", 1033) })
                .TraverseFoldersWith(f => new[] { new FolderId(f.Id * 10) })
                .HandleFolder(f => visited.Add("folder " + f))
                .HandleContent(c => visited.Add("content " + c))
                .Start();

            // Content ids print as id, underscore, language. Folder 70 is handled but its own
            // content and children are not, so only the start folder is traversed.
            Assert.Equal(new[] { "content 71_1033", "content 72_1033", "folder 70" }, visited);
        }

        [Fact]
        public void FolderCrawlSkipsWhatHasNoHandler()
        {
            var visited = new List<ContentId>();

            // With no folder handler, the folder traversal is never called, since it would throw
            // and fail the test. The start folder itself is not handled either.
            new CmsFolderCrawler().Crawl(new FolderId(0))
                .TraverseContentWith(f => new[] { ContentId.Create("3", 1033) })
                .TraverseFoldersWith(f => throw new System.InvalidOperationException("folders traversed"))
                .HandleContent(visited.Add)
                .Start();

            Assert.Equal(new[] { ContentId.Create("3", 1033) }, visited);
        }

        [Fact]
        public void TaxonomyCrawlHandlesTheStartCategorysContentThenItsChildren()
        {
            var visited = new List<string>();

            // Category 4 yields content "c4" in language 1036 and child categories 5 and 6.
            new CmsTaxonomyCrawler().Crawl(new TaxonomyId(4))
                .TraverseContentWith(t => new[] { ContentId.Create("c" + t, 1036) })
                .TraverseCategoriesWith(t => new[] { new TaxonomyId(t.Id + 1), new TaxonomyId(t.Id + 2) })
                .HandleCategory(t => visited.Add("category " + t))
                .HandleContent(c => visited.Add("content " + c))
                .Start();

            // Content is handled before categories, and categories 5 and 6 are not traversed
            // further.
            Assert.Equal(new[] { "content c4_1036", "category 5", "category 6" }, visited);
        }

        [Fact]
        public void TaxonomyCrawlSkipsWhatHasNoHandler()
        {
            var visited = new List<TaxonomyId>();

            // With no content handler, the content traversal, which throws, is never called.
            new CmsTaxonomyCrawler().Crawl(new TaxonomyId(4))
                .TraverseContentWith(t => throw new System.InvalidOperationException("content traversed"))
                .TraverseCategoriesWith(t => new[] { new TaxonomyId(9) })
                .HandleCategory(visited.Add)
                .Start();

            Assert.Equal(new[] { new TaxonomyId(9) }, visited);
        }
    }
}

/*
 * Drives FindContentStrategy's publish, update and delete hooks against the shared Find fixture
 * and checks which documents appear in or vanish from the index. Each document is keyed as content
 * id, underscore, language id. Content, folders, taxonomies and tags are seeded into the static
 * CmsStore before a hook runs, and asserts wait on the fixture rather than reading once. One test
 * emits a remove-all message directly. Another builds its own indexing application with a type
 * mapping and restarts the bootstrapper afterwards.
 */
using System.Linq;
using System.Threading;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Application;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Strategies;
using Jallavik.Cms.Framework.Content;
using Jallavik.Cms.Organization;
using Jallavik.Cms.Community;
using Jallavik.Cms.Content;
using Jallavik.Messaging;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    /// <summary>
    /// Sharing the Find collection gives every class in it the same FindFixture and keeps those
    /// classes from running in parallel, so they all index into one shared index.
    /// </summary>
    [Collection("Find")]
    public class IndexSyncTests
    {
        private readonly FindFixture find;

        public IndexSyncTests(FindFixture find)
        {
            this.find = find;
        }

        /// <summary>
        /// The request's content language picks which language's document a hook touches; -1 is
        /// used below to delete every language at once.
        /// </summary>
        private static CmsEventArgs Language(int languageId)
        {
            return new CmsEventArgs { RequestInformation = new EkRequestInformation { ContentLanguage = languageId } };
        }

        [Fact]
        public void PublishedContentIsIndexedWithItsFieldsAndUpdateReplacesIt()
        {
            // Folder 302 sits under 301, so the indexed folder path lists the root first:
            // /301/302/.
            CmsStore.Folders.Add(new FolderData { Id = 301, ParentId = 0, Name = "News" });
            CmsStore.Folders.Add(new FolderData { Id = 302, ParentId = 301, Name = "Local" });
            CmsStore.Taxonomies.Add(new TaxonomyData { Id = 310, ParentId = 0, Name = "Sport", LanguageId = 1033 });
            // The category and the tag are both attached to content 300 in language 1033, the same
            // pair the published document uses, so each shows up as the single entry asserted
            // below.
            CmsStore.TaxonomyAssignments.Add(new TaxonomyAssignmentData { TaxonomyId = 310, ContentId = 300, LanguageId = 1033 });
            CmsStore.Tags.Add(new TagData { Id = 320, Text = "football", LanguageId = 1033 });
            CmsStore.TagAssignments.Add(new TagAssignmentData { TagId = 320, ObjectId = 300, ObjectType = Common.EkEnumeration.CMSObjectTypes.Content, LanguageId = 1033 });
            var content = FindFixture.AddContent(300, folderId: 302, title: "Cup final");
            var strategy = new FindContentStrategy();

            strategy.OnAfterPublishContent(content, Language(1033));

            var document = find.WaitForDocument("300_1033");
            // Each indexed text field is expected with a trailing " #"; the modification date is
            // compared as is.
            Assert.Equal("Cup final #", document.Title);
            Assert.Equal("Summary 300 #", document.Summary);
            Assert.Equal("<p>Body 300</p> #", document.Body);
            Assert.Equal("/301/302/ #", document.Folder.IdPath);
            Assert.Equal("Editor Ann #", document.Editor.FullName);
            Assert.Equal("Sport #", document.Categories.Single().Name);
            Assert.Equal("football #", document.Tags.Single().Text);
            Assert.Equal(content.DateModified, document.ModificationDate);

            // Updating reuses id 300_1033, so the new title replaces the old one in the same
            // document instead of adding a second.
            content.Title = "Cup final replay";
            strategy.OnAfterUpdateContent(content, Language(1033));
            FindFixture.WaitFor(() => find.Documents.Get<Models.Content>("300_1033").Title == "Cup final replay #", "the updated title");
        }

        [Fact]
        public void DeleteRemovesOneLanguageOrEveryLanguage()
        {
            var strategy = new FindContentStrategy();
            // Two contents in two languages give four documents, and all four are awaited before
            // any delete.
            foreach (var language in new[] { 1033, 1053 })
            {
                strategy.OnAfterPublishContent(FindFixture.AddContent(330, language), Language(language));
                strategy.OnAfterPublishContent(FindFixture.AddContent(331, language), Language(language));
            }
            new[] { "330_1033", "330_1053", "331_1033", "331_1053" }.ToList().ForEach(id => find.WaitForDocument(id));

            // A delete in language 1053 removes only 330_1053, while -1 on 331 removes both of its
            // languages.
            strategy.OnBeforeDeleteContent(330, Language(1053));
            strategy.OnAfterDeleteContent(330, Language(1053));
            strategy.OnBeforeDeleteContent(331, Language(-1));
            // Another instance's before-delete, for content never added, runs between 331's before
            // and after calls; the waits below show 331 is still removed in both languages.
            new FindContentStrategy().OnBeforeDeleteContent(332, Language(1033));
            strategy.OnAfterDeleteContent(331, Language(-1));

            find.WaitForNoDocument("330_1053");
            find.WaitForNoDocument("331_1033");
            find.WaitForNoDocument("331_1053");
            Assert.NotNull(find.Documents.Get<Models.Content>("330_1033"));
        }

        [Fact]
        public void UnsearchableOrMissingContentIsRemovedInsteadOfIndexed()
        {
            var strategy = new FindContentStrategy();
            var content = FindFixture.AddContent(340);
            var gone = FindFixture.AddContent(341);
            strategy.OnAfterPublishContent(content, Language(1033));
            strategy.OnAfterPublishContent(gone, Language(1033));
            find.WaitForDocument("340_1033");
            find.WaitForDocument("341_1033");

            // Turning IsSearchable off and removing 341 from the store both make the next update
            // delete the document instead of reindexing it.
            content.IsSearchable = false;
            CmsStore.Contents.Remove(gone);
            strategy.OnAfterUpdateContent(content, Language(1033));
            strategy.OnAfterUpdateContent(gone, Language(1033));

            find.WaitForNoDocument("340_1033");
            find.WaitForNoDocument("341_1033");
        }

        [Fact]
        public void RemoveAllDeletesOnlyDocumentsIndexedBeforeItsTime()
        {
            var strategy = new FindContentStrategy();
            strategy.OnAfterPublishContent(FindFixture.AddContent(350), Language(1033));
            find.WaitForDocument("350_1033");
            // The two sleeps put the message's construction time strictly between the two
            // publishes, so 350 falls before it and 351 after it.
            Thread.Sleep(20);
            var removeAll = new RemoveAllMessage();
            Thread.Sleep(20);
            strategy.OnAfterPublishContent(FindFixture.AddContent(351), Language(1033));
            find.WaitForDocument("351_1033");

            // The message is emitted only after 351 is indexed, yet the asserts show the removal
            // still spares 351.
            new IndexingMessageEmitterFactory().Create().Emit(removeAll);

            find.WaitForNoDocument("350_1033");
            // Waiting for the queues lets the removal finish before 351 is checked; without it the
            // check could pass before the message was handled.
            FindFixture.WaitForQueues();
            Assert.NotNull(find.Documents.Get<Models.Content>("351_1033"));
        }

        /// <summary>
        /// Target type for the mapping below; Headline is its only property.
        /// </summary>
        public class CustomDocument
        {
            public string Headline { get; set; }
        }

        [Fact]
        public void TypeMappedContentIsIndexedTwiceAndDeleteTakesTheMappedDocumentWithIt()
        {
            var appBuilder = new MessagingApplicationBuilder();
            // A separate director wired to the fixture's Find client, so the type mapping belongs
            // to this application only.
            var director = new JallavikIndexingApplicationDirector
            {
                FindClient = find.Client,
                ContentManagerFactory = () => new ContentManager(),
                FolderManagerFactory = () => new FolderManager(),
                TagFactory = () => new TagManager(),
                TaxonomyManagerFactory = () => new TaxonomyManager(),
                UserGroupManagerFactory = () => new Jallavik.Cms.User.UserGroupManager(),
                LibraryFactory = () => new LibraryManager()
            };
            // Only content 360 is mapped, and its title is upper-cased, so "Mapped" becomes
            // "MAPPED".
            director.Types.Register(c => new CustomDocument { Headline = c.Title.ToUpper() }).For(c => c.Id == 360);
            director.Configure(appBuilder);
            appBuilder.Start();
            try
            {
                var strategy = new FindContentStrategy();
                strategy.OnAfterPublishContent(FindFixture.AddContent(360, title: "Mapped"), Language(1033));

                FindFixture.WaitFor(() => find.Documents.Get<CustomDocument>("custom_360_1033")?.Headline == "MAPPED", "the mapped document");
                // The regular document is still indexed, and its Reference carries the mapped
                // document's id.
                Assert.Equal("custom_360_1033", find.WaitForDocument("360_1033").Reference.Id);

                // Deleting the content removes both the regular and the mapped document.
                strategy.OnBeforeDeleteContent(360, Language(1033));
                strategy.OnAfterDeleteContent(360, Language(1033));
                find.WaitForNoDocument("360_1033");
                find.WaitForNoDocument("custom_360_1033");
            }
            finally
            {
                // Runs even when an assert fails, starting the bootstrapper again after this
                // custom application.
                JallavikFindBootstrapper.Start();
            }
        }
    }
}

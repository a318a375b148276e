/*
 * Calls the strategies for folders, taxonomies, taxonomy item assignments and metadata types, then
 * checks which documents get indexed again or removed. The helpers add folders, language-1033
 * categories and category assignments to CmsStore; each event is then raised on a strategy with
 * the En arguments taken from CmsEventContentTests. The tests wait on the shared fixture for
 * documents to appear or disappear. Where nothing should be indexed, they first drain the message
 * queues and then check that no document exists. They share the fixture and store with the other
 * "Find" test classes, so each test keeps to its own id range.
 */
using System;
using System.Linq;
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Strategies;
using Xunit;
using static Jallavik.Cms.Common.EkEnumeration;
using static Jallavik.Cms.Find.Tests.Jobs.CmsEventContentTests;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    [Collection("Find")]
    public class CmsEventStructureTests
    {
        private readonly FindFixture find;

        public CmsEventStructureTests(FindFixture find)
        {
            this.find = find;
        }

        /// <summary>
        /// A parent id of 0 puts the folder at the root; the folder is added to the shared store
        /// before it is returned.
        /// </summary>
        private static FolderData Folder(long id, long parentId = 0)
        {
            var folder = new FolderData { Id = id, ParentId = parentId, Name = "Folder " + id };
            CmsStore.Folders.Add(folder);
            return folder;
        }

        /// <summary>
        /// The category is always in language 1033, and its type defaults to Content; the
        /// discussion board case passes its own type.
        /// </summary>
        private static TaxonomyData Category(long id, long parentId = 0, TaxonomyType type = TaxonomyType.Content)
        {
            var category = new TaxonomyData { Id = id, ParentId = parentId, Name = "Category " + id, LanguageId = 1033, TaxonomyType = type };
            CmsStore.Taxonomies.Add(category);
            return category;
        }

        /// <summary>
        /// Adds the assignment before the content row, so the content is already in its category
        /// when any strategy reads it.
        /// </summary>
        private static ContentData Assigned(long categoryId, long contentId)
        {
            CmsStore.TaxonomyAssignments.Add(new TaxonomyAssignmentData { TaxonomyId = categoryId, ContentId = contentId, LanguageId = 1033 });
            return FindFixture.AddContent(contentId);
        }

        /// <summary>
        /// Returns null rather than throwing when the document is not in the index, which is how
        /// the absence checks below work.
        /// </summary>
        private string Title(string id) => find.Documents.Get<Models.Content>(id)?.Title;

        [Fact]
        public void FolderEventsIndexOrRemoveTheContentBelow()
        {
            // Folder 541 sits inside 540, and 545 is a separate root folder used as the copy
            // target later.
            var folder = Folder(540);
            Folder(541, 540);
            Folder(545);
            FindFixture.AddContent(542, folderId: 540);
            var below = FindFixture.AddContent(543, folderId: 541);
            // The library item lies in subfolder 541 with content id 546, so an update on folder
            // 540 is expected to reach it through the subfolder.
            CmsStore.LibraryItems.Add(new LibraryData { Id = 544, ContentId = 546, LanguageId = 1033, ParentId = 541, Title = "Map", LibraryType = LibraryType.Images });
            var strategy = new FindFolderStrategy();

            strategy.OnAfterUpdateFolder(folder, En);
            // Content directly in 540, content in its subfolder and the library item must all be
            // indexed by one folder update.
            new[] { "542_1033", "543_1033", "546_1033" }.ToList().ForEach(id => find.WaitForDocument(id));

            below.Title = "Moved";
            // The title changed only in the store, so "Moved #" shows that moving folder 540
            // indexed again the content in its subfolder.
            strategy.OnAfterMove(540, En);
            FindFixture.WaitFor(() => Title("543_1033") == "Moved #", "the moved content");

            FindFixture.AddContent(547, folderId: 545);
            // The copy goes from 540 to 545, and content 547 in the target folder is what the test
            // expects indexed.
            strategy.OnAfterCopy(540, 545, En);
            find.WaitForDocument("547_1033");

            strategy.OnBeforeDeleteFolder(540, En);
            // Deleting 540 removes everything below it, while 547 in the other folder must stay.
            new[] { "542_1033", "543_1033", "546_1033" }.ToList().ForEach(find.WaitForNoDocument);
            Assert.NotNull(Title("547_1033"));
        }

        [Fact]
        public void TaxonomyAddOrUpdateIndexesTheCategoryAndItsChildrenNotADiscussionBoard()
        {
            var category = Category(550);
            Category(551, 550);
            var board = Category(555, type: TaxonomyType.DiscussionBoard);
            Assigned(550, 552);
            var child = Assigned(551, 553);
            Assigned(555, 556);
            var strategy = new FindTaxonomyStrategy();

            // Add and update events for a discussion board are raised before the content category,
            // so that later checks can confirm they indexed nothing.
            strategy.OnAfterAdd(board, En);
            strategy.OnAfterUpdate(board, En);
            strategy.OnAfterAdd(category, En);
            find.WaitForDocument("552_1033");
            // Content in the child category is indexed too, and its document lists category 551.
            Assert.Contains(find.WaitForDocument("553_1033").Categories, c => c.Id == "551");

            child.Title = "Updated";
            strategy.OnAfterUpdate(category, En);
            // An update on the parent indexes the child category's content again, so the changed
            // title shows up.
            FindFixture.WaitFor(() => Title("553_1033") == "Updated #", "the child category's content");
            // Content 556 is only in the discussion board, so no document should exist for it.
            Assert.Null(Title("556_1033"));
        }

        [Fact]
        public void TaxonomyDeleteIndexesAgainWhatFindHoldsUnderItPageByPage()
        {
            Category(560);
            var ids = Enumerable.Range(561, 12).Select(id => id + "_1033").ToList();
            var strategy = new FindContentStrategy();
            // Twelve contents are published in category 560, and each must show that single
            // category before the delete.
            Enumerable.Range(561, 12).ToList().ForEach(id => strategy.OnAfterPublishContent(Assigned(560, id), En));
            ids.ForEach(id => Assert.Equal("560", find.WaitForDocument(id).Categories.Single().Id));

            // The category and its assignments leave the store before the delete event, so
            // documents indexed again carry no category.
            CmsStore.Taxonomies.RemoveAll(t => t.Id == 560);
            CmsStore.TaxonomyAssignments.RemoveAll(a => a.TaxonomyId == 560);
            new FindTaxonomyStrategy().OnAfterDelete(560, 1033, En);

            // The test expects every one of the twelve documents indexed again, found through what
            // the index holds since the store no longer links them to 560.
            ids.ForEach(id => FindFixture.WaitFor(() => !find.Documents.Get<Models.Content>(id).Categories.Any(), "no category on " + id));
        }

        [Fact]
        public void TaxonomyCopyIndexesTheCopyAndWithDeleteSourceTheSource()
        {
            Category(575);
            Category(576);
            Category(577);
            new FindContentStrategy().OnAfterPublishContent(Assigned(575, 573), En);
            find.WaitForDocument("573_1033");
            Assigned(576, 574);
            var strategy = new FindTaxonomyStrategy();

            // A copy from 575 to 576 without deleting the source indexes content in the target
            // category, here 574.
            strategy.OnAfterCopy(575, 576, 1033, false, En);
            find.WaitForDocument("574_1033");
            FindFixture.WaitForQueues();
            // After the queues drain, content 573 still has its source category, so the source
            // itself was not indexed again.
            Assert.Equal("Category 575 #", find.Documents.Get<Models.Content>("573_1033").Categories.Single().Name);

            Assigned(577, 578);
            // With the delete source flag set, the source category leaves the store first, so
            // indexing 573 again must drop its category.
            CmsStore.Taxonomies.RemoveAll(t => t.Id == 575);
            CmsStore.TaxonomyAssignments.RemoveAll(a => a.TaxonomyId == 575);
            strategy.OnAfterCopy(575, 577, 1033, true, En);
            find.WaitForDocument("578_1033");
            FindFixture.WaitFor(() => !find.Documents.Get<Models.Content>("573_1033").Categories.Any(), "the source's content indexed again");
        }

        [Fact]
        public void AssignAndRemoveItemIndexContentOrFolderByItemType()
        {
            var strategy = new FindTaxonomyStrategy();
            // Goes through every TaxonomyItemType value in its declared order, using ids from 585
            // upward.
            var types = Enum.GetValues(typeof(TaxonomyItemType)).Cast<TaxonomyItemType>().ToList();
            for (var i = 0; i < types.Count; i++)
            {
                var id = 585 + i;
                // Types declared at or after Blog are matched through a folder with the same id as
                // the content, so the test puts the content in that folder.
                var byFolder = types[i] >= TaxonomyItemType.Blog;
                FindFixture.AddContent(id, folderId: byFolder ? Folder(id).Id : 0);
                // The id list ends with a comma; even indexes use OnAfterAssignItem and odd ones
                // OnAfterRemoveItem, so both paths are covered across the types.
                var request = new TaxonomyRequest { TaxonomyItemType = types[i], TaxonomyLanguage = 1033, TaxonomyIdList = id + "," };
                (i % 2 == 0 ? (Action<TaxonomyRequest, CmsEventArgs>)strategy.OnAfterAssignItem : strategy.OnAfterRemoveItem)(request, En);
            }

            types.Select((t, i) => (585 + i) + "_1033").ToList().ForEach(id => find.WaitForDocument(id));

            FindFixture.AddContent(594, folderId: Folder(594).Id);
            FindFixture.AddContent(595, folderId: Folder(595).Id);
            // A discussion board sync request for 594 and 595 is sent through both assign and
            // remove, and neither is expected to index anything.
            var board = new TaxonomySyncRequest { TaxonomyType = TaxonomyType.DiscussionBoard, SyncIdList = "594,595" };
            strategy.OnAfterAssignItem(board, En);
            strategy.OnAfterRemoveItem(board, En);
            FindFixture.WaitForQueues();
            Assert.Null(Title("594_1033"));

            // The same requests without a taxonomy type are expected to index each id, one through
            // assign and one through remove.
            strategy.OnAfterAssignItem(new TaxonomySyncRequest { SyncIdList = "594" }, En);
            strategy.OnAfterRemoveItem(new TaxonomySyncRequest { SyncIdList = "595" }, En);
            find.WaitForDocument("594_1033");
            find.WaitForDocument("595_1033");
        }

        [Fact]
        public void MetadataEditOrDeleteEmptiesFindAndIndexesTheRootFolder()
        {
            var strategy = new FindMetadataStrategy();
            // Content 597 is indexed and then taken out of the store, so a later full pass should
            // remove its document.
            var gone = FindFixture.AddContent(597);
            new FindContentStrategy().OnAfterPublishContent(gone, En);
            find.WaitForDocument("597_1033");
            var added = FindFixture.AddContent(598);
            CmsStore.Contents.Remove(gone);

            // Adding a metadata type is expected to do nothing: 598 is not indexed and 597 stays.
            strategy.OnAfterMetaTypeAdded(new MetaTypeBaseData { Id = 599 }, En);
            FindFixture.WaitForQueues();
            Assert.Null(Title("598_1033"));
            Assert.NotNull(Title("597_1033"));

            // Editing a metadata type is expected to remove what the store no longer holds and
            // index root content such as 598.
            strategy.OnAfterMetaTypeEdited(new MetaTypeBaseData { Id = 599 }, En);
            find.WaitForNoDocument("597_1033");
            find.WaitForDocument("598_1033");

            // Removing 598 from the store first means the delete event must remove its document as
            // well.
            CmsStore.Contents.Remove(added);
            strategy.OnAfterMetaTypeDeleted(599, En);
            find.WaitForNoDocument("598_1033");
        }
    }
}

/*
 * Tests full and incremental crawls, the crawl history and status records, the admin page's guard
 * against starting a second crawl, and the status checks. Each test sets up content in CmsStore
 * and index history through the change trigger, starts a crawl through the application services,
 * then polls the crawl status and documents through the shared fixture. The constructor drains the
 * message queues so work left from earlier tests does not change the counts here. Some tests reach
 * private members by reflection, such as the admin page's handlers and the status service's list
 * of checks, and put back what they replace in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Application;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Resources;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Web;
using Mono.Data.Sqlite;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    // Index all, incremental crawl, crawl status and the status checks.
    [Collection("Find")]
    public class CrawlTests
    {
        private readonly FindFixture find;

        public CrawlTests(FindFixture find)
        {
            this.find = find;
            // Work still queued from an earlier test could change progress counts or documents
            // here, so the queues are drained before each test.
            FindFixture.WaitForQueues();
        }

        /// <summary>
        /// Reads the crawl status record, which carries a Status string and a Progress string of
        /// the form done/total.
        /// </summary>
        private static Models.CrawlStatusModel Status() => new CrawlHistoryRepository().GetCurrentStatus();

        /// <summary>
        /// Counts all content the indexing service finds under the root folder id 0; this is the
        /// total a finished crawl reports.
        /// </summary>
        private static int RootCount() => ApplicationServices.IndexingService.contentService.GetAllContentByFolderId(new FolderId(0)).Count;

        /// <summary>
        /// Formats each check as component and message, adding " !" when the check is not OK, so a
        /// whole result can be compared as one string array.
        /// </summary>
        private static string[] Check() => ApplicationServices.StatusService.Check().Select(c => c.Component + ": " + c.Message + (c.IsOk ? "" : " !")).ToArray();

        [Fact]
        public void IndexAllReindexesEverythingUnderTheRootWithProgressFromZeroToDone()
        {
            // The store is shared across tests, so the folder is added only when it is missing.
            if (!CmsStore.Folders.Any(f => f.Id == 602))
            {
                CmsStore.Folders.Add(new FolderData { Id = 602, ParentId = 0, Name = "Crawl" });
            }
            FindFixture.AddContent(600);
            FindFixture.AddContent(600, 1053);
            FindFixture.AddContent(601, folderId: 602);
            CmsStore.LibraryItems.RemoveAll(l => l.Id == 603);
            CmsStore.LibraryItems.Add(new LibraryData { Id = 603, ContentId = 603, LanguageId = 1033, ParentId = 602, Title = "Logo", FileName = "logo.png", LibraryType = LibraryType.Images });
            FindFixture.AddContent(604);
            // Content 604 is indexed through the change trigger and then removed from the store,
            // so the full crawl must remove its document and history.
            ApplicationServices.ContentChangeTrigger.Add(new ContentId("604", 1033));
            find.WaitForDocument("604_1033");
            FindFixture.WaitForQueues();
            CmsStore.Contents.RemoveAll(c => c.Id == 604);
            var total = RootCount();

            ApplicationServices.IndexingService.IndexAll();

            var seen = new List<int>();
            // Each poll records the number before the slash, or 0 while progress is null; the wait
            // ends when status is Done with done equal to total.
            FindFixture.WaitFor(() => { var s = Status(); seen.Add(int.Parse((s.Progress ?? "0").Split('/')[0])); return s.Status == "Done" && s.Progress == total + "/" + total; }, "the crawl to be done");
            FindFixture.WaitForQueues();
            Assert.Equal(0, seen.First());
            // Progress must start at 0 and never go down; sorting the recorded numbers must give
            // back the same list.
            Assert.Equal(seen.OrderBy(n => n), seen);
            find.WaitForNoDocument("604_1033");
            new[] { "600_1033", "600_1053", "601_1033", "603_1033" }.ToList().ForEach(id => find.WaitForDocument(id));
            // After the crawl removes 604, its history status is null, the same as for content
            // never indexed.
            Assert.Null(new ContentUpdateHistoryRepository().GetContentToIndex(new List<ContentId> { new ContentId("604", 1033) }).Single().Status);
        }

        [Fact]
        public void IncrementalCrawlAddsContentNeverIndexedOrRemovedSinceAndSkipsIndexedContent()
        {
            var trigger = ApplicationServices.ContentChangeTrigger;
            FindFixture.AddContent(610, title: "Kept");
            FindFixture.AddContent(612);
            trigger.Add(new ContentId("610", 1033));
            trigger.Add(new ContentId("612", 1033));
            find.WaitForDocument("612_1033");
            // 612 is indexed and then deleted, so its history reads as added to the index again,
            // and the incremental crawl must index it again.
            trigger.Delete(new ContentId("612", 1033));
            find.WaitForNoDocument("612_1033");
            FindFixture.WaitForQueues();
            // 610 is already indexed, so its title change in the store must not reach the index
            // during an incremental crawl; 611 has never been indexed.
            CmsStore.Contents.Single(c => c.Id == 610).Title = "Changed";
            FindFixture.AddContent(611);

            ApplicationServices.IndexingService.IncrementalCrawl();

            find.WaitForDocument("611_1033");
            find.WaitForDocument("612_1033");
            FindFixture.WaitForQueues();
            // The title "Kept #" shows 610 was skipped, and the status must read Done with the
            // root count on both sides of the slash.
            Assert.Equal("Kept #", find.Documents.Get<Models.Content>("610_1033").Title);
            Assert.Equal("Done " + RootCount() + "/" + RootCount(), Status().Status + " " + Status().Progress);
        }

        [Fact]
        public void HistoryGivesNothingWhenNeverIndexedIndexedWhenIndexedAndAddedToIndexWhenDeletedSince()
        {
            var history = new ContentUpdateHistoryRepository();
            history.IndexComplete(new ContentId("621", 1033));
            history.IndexComplete(new ContentId("622", 1033));
            // The delete follows the index for 622, so its history ends as deleted after indexed.
            history.DeleteComplete(new ContentId("622", 1033));

            var statuses = history.GetContentToIndex(new[] { "620", "621", "622" }.Select(id => new ContentId(id, 1033)).ToList());

            // A null status prints as an empty string, so content never indexed shows as "620:".
            Assert.Equal(new[] { "620:", "621:Indexed", "622:AddedToIndex" }, statuses.OrderBy(s => s.ContentId).Select(s => s.ContentId + ":" + s.Status));
        }

        [Fact]
        public void AdminPageRefusesANewCrawlWhileOneIsRunning()
        {
            var crawls = new CrawlHistoryRepository();
            // Saves a crawl of 1000000 items, which the status then reports as still crawling.
            crawls.Save(1000000);
            try
            {
                foreach (var handler in new[] { "OnIndexAll", "OnIncrementalCrawl" })
                {
                    // The page object is made without running its constructor, and its view model
                    // is set through reflection, so the non-public click handlers can run outside
                    // a web request.
                    var page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Default));
                    var model = new FindStatusViewModel(ApplicationServices.ResourceFactory.Create(), ApplicationServices.StatusService, ApplicationServices.IndexingService, ApplicationServices.UserService);
                    typeof(Default).GetProperty("ViewModel").SetValue(page, model);
                    typeof(Default).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    // Both handlers must refuse with the one informational message whose heading
                    // is the resource text for that key.
                    Assert.Equal(ApplicationServices.ResourceFactory.Create().Get("dontCrawMessageBody"), model.InformationalMessages.Single().Heading);
                }

                FindFixture.WaitForQueues();
                Assert.Equal("Crawling", Status().Status);
                // The saved crawl is unchanged, so neither handler started a new one.
                Assert.EndsWith("/1000000", Status().Progress);
            }
            finally
            {
                // Runs even when an assertion fails, saving 0 in place of the 1000000-item record.
                crawls.Save(0);
            }
        }

        [Fact]
        public void StatusChecksGiveConfigurationAvailabilityCrawlStatusAndNoItemsBeforeAnyCrawl()
        {
            // The SQLite file name is taken from the Data Source part of the configured connection
            // string.
            var file = new System.Data.SqlClient.SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Jallavik.DbConnection"].ConnectionString).DataSource;
            using (var db = new SqliteConnection("Data Source=" + file))
            using (var command = new SqliteCommand("DELETE FROM EpiserverFindCrawlHistory", db))
            {
                db.Open();
                // Clearing every crawl history row is what makes the crawl status read Pending and
                // the item count 0.
                command.ExecuteNonQuery();
            }

            Assert.Equal(new[] { "Find Configuration: Ok", "Find Availability: Available", "Crawl Status: Pending", "Items: 0" }, Check());
        }

        [Fact]
        public void FindDownGivesUnavailable()
        {
            // Reads the status service's private list of checks and finds the indexing director
            // among the delegates' targets, since the availability check runs on its client.
            var checks = (List<Func<IResourceProvider, ComponentStatus>>)typeof(ApplicationStatusService).GetField("statusChecks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ApplicationServices.StatusService);
            var director = checks.Select(c => c.Target).OfType<JallavikIndexingApplicationDirector>().First();
            // Binding to port 0 lets the system pick a free port; stopping the listener leaves
            // that port with nothing listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var client = director.FindClient;
            director.FindClient = new EPiServer.Find.Client("http://127.0.0.1:" + closedPort + "/", "tests");
            try
            {
                // The availability check is second in the list, and against a closed port it must
                // report Unavailable with the " !" mark.
                Assert.Equal("Find Availability: Unavailable !", Check()[1]);
            }
            finally
            {
                // Putting the original client back keeps later tests in the collection talking to
                // the running server.
                director.FindClient = client;
            }
        }
    }
}

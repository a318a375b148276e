/*
 * Tests the Find admin screens and the eSync notification against the shared Find fixture: the
 * status page's permission check, its status, index-all and incremental-crawl actions, saving,
 * listing, running and deleting external-site connectors, and the reindex POST sent after an eSync
 * run. Every test runs as user 1 unless it changes the static CmsStore.UserId, and any test that
 * does so sets it back in a finally block. Connector names end in " 800", and each test deletes
 * the connectors it saves, so later tests that filter on that suffix see only their own. Expected
 * messages are compared through resource ids rather than literal text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Jallavik.Cms.CoreService;
using Jallavik.Cms.Find.EsyncNotification;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Web;
using Jallavik.Cms.Find.Web.EPiServerFind;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    // The admin screens' view model and page methods, and the eSync notification.
    [Collection("Find")]
    public class AdminPageTests
    {
        /// <summary>
        /// The fixture shared by the "Find" collection, used here to wait until a document reaches
        /// the index.
        /// </summary>
        private readonly FindFixture find;

        public AdminPageTests(FindFixture find)
        {
            this.find = find;
            // xUnit builds a new instance for each test, so this queue wait runs before every test
            // in the class.
            FindFixture.WaitForQueues();
        }

        /// <summary>
        /// Resolves a resource id to its text, so the expected messages follow whatever the
        /// resources hold.
        /// </summary>
        private static string Text(string id) => ApplicationServices.ResourceFactory.Create().Get(id);

        private static FindStatusViewModel StatusPage() => new FindStatusViewModel(ApplicationServices.ResourceFactory.Create(),
            ApplicationServices.StatusService, ApplicationServices.IndexingService, ApplicationServices.UserService);

        /// <summary>
        /// Parses the connector listing and returns the objects in its "hits" array.
        /// </summary>
        private static JObject[] Connectors() => JObject.Parse(CrawlExternalSite.GetConnector(1000)).Value<JArray>("hits").Cast<JObject>().ToArray();

        /// <summary>
        /// SingleOrDefault returns null when no job has this id, which the delete test relies on,
        /// and throws if two jobs share it.
        /// </summary>
        private static JObject Job(string id) => JObject.Parse(CrawlExternalSite.GetConnectorStatus()).Value<JArray>("hits").Cast<JObject>().SingleOrDefault(j => (string)j["id"] == id);

        private static Connector Connector(string name, string type, string url)
        {
            var urls = new List<string> { url };
            // A crawler takes the URL as a starting URL and any other type takes it as a feed URL.
            // For example, ("Feed", "rss_atom", "/rss") leaves starting_urls empty and sets
            // feed_urls to ["/rss"]. The nested initializer assigns to the configuration object a
            // new Connector already holds.
            return new Connector { name = name, type = type, configuration = { starting_urls = type == "crawler" ? urls : new List<string>(), feed_urls = type == "crawler" ? new List<string>() : urls } };
        }

        [Fact]
        public void OnlyAnAdministratorHasPermission()
        {
            // The asserts expect user 1 to have permission and user 800, whose only group is 2,
            // not to have it.
            CmsStore.Users.Add(new UserData { Id = 800, UserName = "plain", GroupIds = { 2 } });
            try
            {
                Assert.True(StatusPage().HasPermission());
                CmsStore.UserId = 800;
                Assert.False(StatusPage().HasPermission());
            }
            finally
            {
                // CmsStore.UserId is static and shared with the other tests, so it must go back to
                // user 1 even when an assert fails.
                CmsStore.UserId = 1;
            }
        }

        [Fact]
        public void StatusPageChecksAndIndexAllAndIncrementalCrawlRunWithTheirMessage()
        {
            CmsStore.Folders.Add(new FolderData { Id = 801, ParentId = 0, Name = "Admin" });
            FindFixture.AddContent(800, folderId: 801);
            var page = StatusPage();

            page.CheckStatus();
            page.IndexAll();
            // The document id starts with the content id given to AddContent.
            find.WaitForDocument("800_1033");
            FindFixture.WaitForQueues();
            // This content is added only after IndexAll has finished, so only the incremental
            // crawl can bring document 802 into the index.
            FindFixture.AddContent(802, folderId: 801);
            page.IncrementalCrawl();

            // All four status components must appear in this exact order, each with the localized
            // name for its id.
            Assert.Equal(new[] { "findConfiguration", "findAvailability", "crawlStatus", "totalcount" }.Select(Text), page.Status.Components.Select(c => c.Name));
            Assert.All(page.Status.Components, c => Assert.True(c.IsOk));
            // Of the three calls, two are expected to add the index-all message with both its
            // heading and its body.
            Assert.Equal(2, page.InformationalMessages.Count(m => m.Heading == Text("indexAllMessageHeading") && m.Body == Text("indexAllMessageBody")));
            find.WaitForDocument("802_1033");
        }

        /// <summary>
        /// Each row breaks one rule. A whitespace type counts as blank, and a URL that is not
        /// absolute, such as "example dot com" or "/rss", is invalid. An empty URL for rss_atom is
        /// reported as a blank feed URL because Connector puts it in feed_urls.
        /// </summary>
        [Theory]
        [InlineData("", "crawler", "http://example.com/", "NameBlank")]
        [InlineData("Site", " ", "http://example.com/", "TypeBlank")]
        [InlineData("Site", "crawler", " ", "StartingUrlBlank")]
        [InlineData("Site", "crawler", "example dot com", "UrlInvalid")]
        [InlineData("Feed", "rss_atom", "", "FeedUrlBlank")]
        [InlineData("Feed", "rss_atom", "/rss", "UrlInvalid")]
        public void SaveConnectorRefusesAnIncompleteConnectorWithItsMessage(string name, string type, string url, string message)
        {
            var before = Connectors().Length;

            // Assert.Throws requires exactly System.Exception, not a subclass, and the message
            // must match the resource text.
            Assert.Equal(Text(message), Assert.Throws<Exception>(() => CrawlExternalSite.SaveConnector(Connector(name, type, url))).Message);
            // The count taken before the save shows that a refused connector is not stored.
            Assert.Equal(before, Connectors().Length);
        }

        [Fact]
        public void SavedConnectorIsListedAndSavingByIdReplacesIt()
        {
            var connector = Connector("Docs 800", "crawler", "http://example.com/docs/");
            connector.configuration.excluded_crawl_patterns = new List<string> { "/private/" };
            var id = (string)JObject.Parse(CrawlExternalSite.SaveConnector(connector))["id"];

            var saved = Connectors().Single(c => (string)c["id"] == id);
            Assert.Equal("Docs 800", (string)saved["name"]);
            Assert.Equal("/private/", (string)saved["configuration"]["excluded_crawl_patterns"].Single());
            // A new Connector carries a schedule object, since a cron is written into one later in
            // this test, yet a connector saved without a cron is listed with a null schedule.
            Assert.Equal(JTokenType.Null, saved["schedule"].Type);

            var feed = Connector("News 800", "rss_atom", "http://example.com/rss");
            // Saving with an existing id replaces that connector, so its name, type and schedule
            // all come from this second save.
            feed.id = id;
            feed.schedule.cron = "0 3 * * *";
            CrawlExternalSite.SaveConnector(feed);

            saved = Connectors().Single(c => (string)c["id"] == id);
            Assert.Equal("News 800 rss_atom 0 3 * * *", $"{saved["name"]} {saved["type"]} {saved["schedule"]["cron"]}");
            // Deleting the connector keeps it out of the " 800" names that
            // PageMethodsRefuseAUserWhoIsNotAnAdministrator checks.
            CrawlExternalSite.DeleteConnector(id);
        }

        [Fact]
        public void ConnectorJobStartsAndStopsAndDeleteRemovesTheConnector()
        {
            var id = (string)JObject.Parse(CrawlExternalSite.SaveConnector(Connector("Jobs 800", "crawler", "http://example.com/"))).GetValue("id");
            Assert.Equal("idle", (string)Job(id)["state"]);

            CrawlExternalSite.StartConnectorJob(id);
            Assert.Equal("running", (string)Job(id)["state"]);
            CrawlExternalSite.StopConnectorJob(id);
            Assert.Equal("stopped", (string)Job(id)["state"]);

            CrawlExternalSite.DeleteConnector(id);
            Assert.DoesNotContain(Connectors(), c => (string)c["id"] == id);
            Assert.Null(Job(id));
            // A whitespace id counts as blank and is refused with the IdBlank message.
            Assert.Equal(Text("IdBlank"), Assert.Throws<Exception>(() => CrawlExternalSite.DeleteConnector(" ")).Message);
        }

        [Fact]
        public void PageMethodsRefuseAUserWhoIsNotAnAdministrator()
        {
            var id = (string)JObject.Parse(CrawlExternalSite.SaveConnector(Connector("Guarded 800", "crawler", "http://example.com/"))).GetValue("id");
            // While user 2 is current, every page method must throw UnauthorizedAccessException,
            // including the plain listing call GetConnector().
            CmsStore.UserId = 2;
            try
            {
                Assert.Throws<UnauthorizedAccessException>(() => CrawlExternalSite.SaveConnector(Connector("Plain 800", "crawler", "http://example.com/")));
                Assert.Throws<UnauthorizedAccessException>(() => CrawlExternalSite.StartConnectorJob(id));
                Assert.Throws<UnauthorizedAccessException>(() => CrawlExternalSite.DeleteConnector(id));
                Assert.Throws<UnauthorizedAccessException>(() => CrawlExternalSite.GetConnector());
            }
            finally
            {
                CmsStore.UserId = 1;
            }

            // After the refusals nothing has changed: the job is still idle, and the only
            // connector with a " 800" name is the one saved before the switch, so "Plain 800" was
            // never stored.
            Assert.Equal("idle", (string)Job(id)["state"]);
            Assert.Equal(new[] { "Guarded 800" }, Connectors().Select(c => (string)c["name"]).Where(n => n.EndsWith(" 800")));
            CrawlExternalSite.DeleteConnector(id);
        }

        [Fact]
        public void ESyncRunPostsReindexToTheSiteThatReceivedContentWhichIndexesAll()
        {
            // Binding port 0 on loopback lets the system pick a free port, which is then released
            // for the HttpListener to use.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var site = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(site + "/");
            listener.Start();
            var posts = new List<string>();
            var serving = new System.Threading.Thread(() =>
            {
                // The thread serves exactly two requests, one for each eSync callback. GetContext
                // blocks until a request arrives.
                for (var i = 0; i < 2; i++)
                {
                    // What FindService.ashx does with the request.
                    var context = listener.GetContext();
                    var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    posts.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + form);
                    // The form body is "action=reindex", so Split('=').Last() passes "reindex" as
                    // the call to run. IsLocal is passed along with it.
                    var result = new FindServiceViewModel(ApplicationServices.IndexingService).ExecuteServiceCall(context.Request.IsLocal, form.Split('=').Last());
                    context.Response.StatusCode = result.Item1;
                    context.Response.Close(System.Text.Encoding.UTF8.GetBytes(result.Item2), false);
                }
            });
            serving.Start();
            try
            {
                // Both the local and the remote root point at the listener, so a bidirectional run
                // posts both notifications to it.
                var profile = new SyncProfile { SyncConfig = { Direction = SyncDirection.Bidirectional } };
                profile.LocalSiteConfig.WebSiteRootUrl = site;
                profile.RemoteSiteConfig.WebSiteRootUrl = site;
                FindFixture.AddContent(803);

                new FindStrategy().OnAfterESyncRunCompleteFromLocal(new SyncSpecificDetails(), profile);
                new FindStrategy().OnAfterESyncRunCompleteFromPeer(new PeerServerDetails(), new SyncSpecificDetails(), profile);

                // The thread ends only after two requests, so the join fails if either callback
                // posted nothing within five seconds.
                Assert.True(serving.Join(5000));
                Assert.Equal(new[] { "POST /EPiServerFind/FindService.ashx action=reindex", "POST /EPiServerFind/FindService.ashx action=reindex" }, posts);
                // The reindex call indexes all content, so content 803, added before the runs,
                // must reach the index.
                find.WaitForDocument("803_1033");
            }
            finally
            {
                // Closing the listener releases the port even when an assert fails.
                listener.Close();
            }
        }
    }
}

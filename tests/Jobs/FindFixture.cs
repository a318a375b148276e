/*
 * Sets up, once for the whole "Find" collection, a fresh database file, the local Find server, a
 * reset CmsStore and the started program. It then exposes a client and a document repository that
 * the tests read. Its static helpers poll a condition every 50 milliseconds for up to 30 seconds,
 * wait for both message queues to drain, and add or replace content rows in the store. Tests in
 * the collection share this state and run one after another.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using EPiServer.Find;
using FindService;
using Jallavik.Cms.Find.Application;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    // Starts the Find service stand-in on the port the test config names, a new SQLite file, and the program itself.
    public class FindFixture : IDisposable
    {
        private readonly FindServer server;

        public FindFixture()
        {
            var dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Jallavik.DbConnection"].ConnectionString).DataSource;
            // Deletes the database file along with its -wal and -shm side files so no old journal
            // is replayed into the new file; deleting a missing file is not an error.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                File.Delete(dataSource + suffix);
            }

            // The server listens on the port from the configured service URL, so the program's
            // client reaches it without any further setup.
            server = new FindServer(new Uri(EPiServer.Find.Configuration.GetConfiguration().ServiceUrl).Port);
            server.Start();
            CmsStore.Reset();
            // The store is reset and the server started before the bootstrapper, so the program
            // starts against empty data and a reachable index.
            JallavikFindBootstrapper.Start();
            Client = EPiServer.Find.Client.CreateFromConfig();
            Documents = new FindDocumentRepository(Client);
        }

        public IClient Client { get; }

        public FindDocumentRepository Documents { get; }

        public static void WaitFor(Func<bool> condition, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            // The condition is checked before the deadline, so one that becomes true just after 30
            // seconds still passes; otherwise the assertion fails with the given description.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static void WaitForQueues()
        {
            var queues = new Jallavik.Messaging.InMemory.InMemoryQueueStore(AppDomain.CurrentDomain);
            // Both the modification and the indexing queue must be empty, and a further 200 ms
            // pause follows once they are.
            WaitFor(() => queues.Get("modification").Count == 0 && queues.Get("indexing").Count == 0, "empty queues");
            Thread.Sleep(200);
        }

        public Models.Content WaitForDocument(string id)
        {
            Models.Content document = null;
            // The lambda keeps the last document it read, so the caller gets the same object the
            // wait succeeded on.
            WaitFor(() => (document = Documents.Get<Models.Content>(id)) != null, "document " + id);
            return document;
        }

        public void WaitForNoDocument(string id)
        {
            WaitFor(() => Documents.Get<object>(id) == null, "no document " + id);
        }

        public static ContentData AddContent(long id, int languageId = 1033, long folderId = 0, string title = null)
        {
            var content = new ContentData { Id = id, LanguageId = languageId, FolderId = folderId, Title = title ?? "Title " + id, Teaser = "Summary " + id, Html = "<p>Body " + id + "</p>", EditorFirstName = "Ann", EditorLastName = "Editor" };
            // Any row with the same id and language is removed first, so calling this again
            // replaces the content rather than adding a duplicate.
            CmsStore.Contents.RemoveAll(c => c.Id == id && c.LanguageId == languageId);
            CmsStore.Contents.Add(content);
            return content;
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Ties the "Find" collection name to this fixture so xUnit creates one FindFixture and gives
    /// it to every test class in the collection.
    /// </summary>
    [CollectionDefinition("Find")]
    public class FindCollection : ICollectionFixture<FindFixture>
    {
    }
}

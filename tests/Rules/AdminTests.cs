// The admin side: FindService's reindex call, the eSync notification, the status checks and the search property names.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Jallavik.Cms.CoreService;
    using Jallavik.Cms.Find.EsyncNotification;
    using Jallavik.Cms.Find.Messages;
    using Jallavik.Cms.Find.Models;
    using Jallavik.Cms.Find.Provider;
    using Jallavik.Cms.Find.Resources;
    using Jallavik.Cms.Find.Services;
    using Jallavik.Cms.Find.Triggers;
    using Jallavik.Cms.Find.Web;
    using Jallavik.Cms.Search;
    using Xunit;

    public class AdminTests
    {
        /// <summary>
        /// Only the remove-all call is expected. The other members throw, so any other call fails
        /// the test. Cleared counts remove-all calls.
        /// </summary>
        private class HistoryRepository : IJallavikContentUpdateHistoryRepository
        {
            public int Cleared;

            public void IndexComplete(ContentId content) => throw new NotSupportedException();

            public void DeleteComplete(ContentId content) => throw new NotSupportedException();

            public List<ContentUpdateStatus> GetContentToIndex(List<ContentId> contents) => throw new NotSupportedException();

            public void RemoveAllContentComplete() => Cleared++;
        }

        /// <summary>
        /// One object fills both the web request and the log arguments of StrategyProcessor. Each
        /// post is recorded as the uri plus "?action=" and the posted action value, and log
        /// messages are dropped.
        /// </summary>
        private class WebRequests : IWebRequestService, ILogService
        {
            public readonly List<string> Posts = new List<string>();

            public void IssueWebRequest(string uri, NameValueCollection postValues) => Posts.Add(uri + "?action=" + postValues["action"]);

            public void Log(string message)
            {
            }
        }

        /// <summary>
        /// Gets what IndexChangeTrigger emits, while the folder and content triggers both emit to
        /// modification. xUnit builds a new instance per test, so both lists start empty in each
        /// test.
        /// </summary>
        private readonly RecordingEmitter indexing = new RecordingEmitter();
        private readonly RecordingEmitter modification = new RecordingEmitter();
        private readonly HistoryRepository history = new HistoryRepository();

        private FindServiceViewModel FindService() => new FindServiceViewModel(new IndexingService(
            new IndexChangeTrigger(indexing, new IndexMessageFactory()),
            new FolderChangeTrigger(modification, new FolderMessageFactory()),
            new ContentChangeTrigger(modification, new ContentMessageFactory()),
            history, null, null));

        [Fact]
        public void AuthorizedReindexEmptiesTheIndexAndRecrawlsFromTheRoot()
        {
            // The first argument is the isLocal flag of the theory below. A local "reindex"
            // returns status 200.
            var result = FindService().ExecuteServiceCall(true, "reindex");

            Assert.Equal(200, result.Item1);
            // Reindex emits one remove-all message to the index emitter and one FolderAddedMessage
            // for root folder 0 to the modification emitter. It also clears the update history
            // once.
            Assert.IsType<RemoveAllMessage>(Assert.Single(indexing.Messages));
            Assert.Equal(new FolderId(0), Assert.IsType<FolderAddedMessage>(Assert.Single(modification.Messages)).Folder);
            Assert.Equal(1, history.Cleared);
        }

        /// <summary>
        /// A local request with an unknown action gets 406, and a non-local reindex gets 403.
        /// Neither emits anything or clears the history.
        /// </summary>
        [Theory]
        [InlineData(true, "crawl", 406)]
        [InlineData(false, "reindex", 403)]
        public void OtherCallsAreRefusedWithoutIndexing(bool isLocal, string action, int status)
        {
            var result = FindService().ExecuteServiceCall(isLocal, action);

            Assert.Equal(status, result.Item1);
            Assert.Empty(indexing.Messages);
            Assert.Empty(modification.Messages);
            Assert.Equal(0, history.Cleared);
        }

        /// <summary>
        /// A site gets a post only if content flows into it. Local notifications post for
        /// PeerToLocal and Bidirectional, remote ones for LocalToPeer and Bidirectional. The
        /// opposite one-way direction posts nothing.
        /// </summary>
        [Theory]
        [InlineData(true, SyncDirection.PeerToLocal, "http://local")]
        [InlineData(true, SyncDirection.Bidirectional, "http://local")]
        [InlineData(true, SyncDirection.LocalToPeer, null)]
        [InlineData(false, SyncDirection.LocalToPeer, "http://remote")]
        [InlineData(false, SyncDirection.Bidirectional, "http://remote")]
        [InlineData(false, SyncDirection.PeerToLocal, null)]
        public void ESyncNotifiesTheSiteThatReceivedContent(bool localNotification, SyncDirection direction, string site)
        {
            var web = new WebRequests();

            new StrategyProcessor(web, web).NotifySite(localNotification, direction, "http://local", "http://remote");

            // A null site means no post at all. Otherwise exactly one reindex call goes to that
            // site's FindService.ashx.
            Assert.Equal(site == null ? new string[0] : new[] { site + "/EPiServerFind/FindService.ashx?action=reindex" }, web.Posts);
        }

        /// <summary>
        /// Worked cases: "Title" (Content, String) gives "ect" plus "title". "Go-Live Date" (Meta,
        /// Date) gives "emd" plus "golivedate", lowercased with the space and hyphen removed. With
        /// strip false, "Go-Live" keeps its case and hyphen after "ebb". Unknown type gets no
        /// prefix, External keeps the name unchanged, and "rank" becomes "score".
        /// </summary>
        [Theory]
        [InlineData("Title", PropertyCategory.Content, PropertyType.String, true, "ecttitle")]
        [InlineData("rank", PropertyCategory.System, PropertyType.Decimal, true, "esfscore")]
        [InlineData("Go-Live Date", PropertyCategory.Meta, PropertyType.Date, true, "emdgolivedate")]
        [InlineData("Go-Live", PropertyCategory.Boost, PropertyType.Boolean, false, "ebbGo-Live")]
        [InlineData("Page Size", PropertyCategory.Meta, PropertyType.Unknown, true, "pagesize")]
        [InlineData("My_Field", PropertyCategory.External, PropertyType.Integer, true, "My_Field")]
        public void PropertyNamesGetCategoryAndTypePrefix(string name, PropertyCategory category, PropertyType type, bool strip, string expected)
        {
            Assert.Equal(expected, new EpiFindPropertyNameResolver().Resolve(name, category, type, strip));
        }

        [Fact]
        public void ShortResolveStripsInvalidCharacters()
        {
            // The overload without a strip argument strips: "Folder.Count" loses the dot and is
            // lowercased behind the Meta/Integer prefix "emi".
            Assert.Equal("emifoldercount", new EpiFindPropertyNameResolver().Resolve("Folder.Count", PropertyCategory.Meta, PropertyType.Integer));
        }

        [Fact]
        public void StatusChecksRunInOrderWithTheProductsTextsOnEveryCheck()
        {
            // The check lambda captures this flag, so flipping it between the two Check calls
            // shows that each Check runs the checks again.
            var configured = false;
            // The first check reads known resources. The second asks for a key the factory's
            // provider lacks, and gets back the "RESOURCE_DOES_NOT_EXIST" text.
            var service = new ApplicationStatusService(new DefaultResourceProviderFactory())
                .CheckStatusWith(r => new ComponentStatus { Component = r.Get("findConfiguration"), Message = r.Get(configured ? "ok" : "missing"), IsOk = configured })
                .CheckStatusWith(r => new ComponentStatus { Component = r.Get("noSuchResource") });

            var before = service.Check().ToList();
            configured = true;
            var after = service.Check().ToList();

            // Results come in registration order. The second check leaves Message null, which
            // prints as empty, and leaves IsOk false.
            Assert.Equal(new[] { "Find Configuration: Missing False", "RESOURCE_DOES_NOT_EXIST:  False" }, before.Select(s => $"{s.Component}: {s.Message} {s.IsOk}"));
            Assert.Equal("Find Configuration: Ok True", $"{after[0].Component}: {after[0].Message} {after[0].IsOk}");
        }
    }
}

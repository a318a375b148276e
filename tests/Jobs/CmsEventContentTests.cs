/*
 * Calls the CMS event strategies for content, assets, catalog entries, library items, tags and
 * private settings, then checks what the search index holds afterwards. Each test first puts rows
 * into CmsStore through the FindFixture helpers and calls a strategy method with a CmsEventArgs
 * carrying a language. It then polls the fixture's document repository until the expected document
 * appears, changes or goes away. Document ids are the content id, an underscore and the language
 * id, and indexed strings are expected back with " #" after them. Every class in the "Find"
 * collection shares one fixture and one store, so each test here uses ids no other test uses.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Jallavik.Cms.Commerce;
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Strategies;
using Newtonsoft.Json;
using Xunit;
using static Jallavik.Cms.Common.EkEnumeration;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    [Collection("Find")]
    public class CmsEventContentTests
    {
        private readonly FindFixture find;

        public CmsEventContentTests(FindFixture find)
        {
            this.find = find;
        }

        /// <summary>
        /// Internal and static so that CmsEventStructureTests can reach it through its using static
        /// import; every single-language event in both classes uses language 1033.
        /// </summary>
        internal static readonly CmsEventArgs En = Language(1033);

        /// <summary>
        /// Sets both the content language and the original language to the same id; the catalog
        /// delete below passes -1 and expects the entry removed in both of its languages.
        /// </summary>
        private static CmsEventArgs Language(int languageId) =>
            new CmsEventArgs { RequestInformation = { ContentLanguage = languageId, OriginalLanguageId = languageId } };

        [Fact]
        public void SmartFormsAndPageBuilderPagesAreIndexedAsTheirKind()
        {
            // A content row with an XML configuration attached is expected in the index as a
            // SmartForm that carries the configuration id, here 7.
            var form = FindFixture.AddContent(500);
            form.XmlConfiguration = new XmlConfigData { Id = 7 };
            // Marking the subtype as page builder data is what makes the test expect a PageBuilder
            // document whose body is the content text.
            var page = FindFixture.AddContent(501);
            page.SubType = CMSContentSubtype.PageBuilderData;
            page.Text = "built page";
            // This text is the id 502, the language 1033 and the title "Old" run together, the
            // same pattern the raw page in the next test uses inside a div.
            var oldRaw = FindFixture.AddContent(502, title: "Old");
            oldRaw.SubType = CMSContentSubtype.PageBuilderData;
            oldRaw.Text = "5021033Old";
            // Modified 11 minutes ago, so unlike page 503 below the test expects this page indexed
            // at once, with that text as its body.
            oldRaw.DateModified = DateTime.Now.AddMinutes(-11);
            var strategy = new FindContentStrategy();

            foreach (var content in new[] { form, page, oldRaw })
            {
                strategy.OnAfterPublishContent(content, En);
            }

            Assert.Equal(7, ((Models.SmartForm)find.WaitForDocument("500_1033")).XmlConfigId);
            Assert.Equal("built page #", Assert.IsType<Models.PageBuilder>(find.WaitForDocument("501_1033")).Body);
            Assert.Equal("5021033Old #", Assert.IsType<Models.PageBuilder>(find.WaitForDocument("502_1033")).Body);
        }

        [Fact]
        public void ARawPageIsQueuedAgainAfterTheDelay()
        {
            var page = FindFixture.AddContent(503, title: "Raw");
            page.SubType = CMSContentSubtype.PageBuilderData;
            page.Text = "<div>5031033Raw</div>";

            // The body holds the id, language and title pattern, so after the queues drain the
            // test expects no document yet.
            new FindContentStrategy().OnAfterPublishContent(page, En);
            FindFixture.WaitForQueues();
            Assert.Null(find.Documents.Get<object>("503_1033"));

            // Only text read after the delay can reach the index, so the later body must be
            // "scraped #" and not the raw markup.
            page.Text = "scraped";
            // The twelve seconds must outlast the delay before the page is queued again; a shorter
            // sleep lets WaitForDocument time out or find only the first result.
            Thread.Sleep(12000);
            Assert.Equal("scraped #", find.WaitForDocument("503_1033").Body);
        }

        /// <summary>
        /// Builds the on-disk path of an asset in folder 590 below the configured asset directory
        /// and creates its directory so the file can be written.
        /// </summary>
        private static string AssetFile(string id)
        {
            var assets = ConfigurationManager.AppSettings["ek_assetPath"].Trim('/');
            // The AssetPath result is joined under the app base directory; backslashes are then
            // swapped for the platform separator so the path also works where the separator is a
            // slash.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assets, Models.AssetPath.Create("/590/", id, "txt").ToString())
                .Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        [Fact]
        public void AnAssetIsIndexedWithItsFileUnlessOverTheSizeLimit()
        {
            // Folder 590 must exist in the store before the assets are published, since both files
            // are placed under that folder's path.
            CmsStore.Folders.Add(new FolderData { Id = 590, Name = "Files" });
            var files = new[] { AssetFile("504"), AssetFile("505") };
            try
            {
                File.WriteAllText(files[0], "file text");
                using (var big = File.Create(files[1]))
                {
                    // Sets the file length just past the configured limit times 10 over 13; with a
                    // limit of 1300 that gives 1300 * 10 / 13 + 1 = 1001 bytes, and the test
                    // expects such a file left out as an attachment.
                    big.SetLength(long.Parse(ConfigurationManager.AppSettings["ek_EpiFindLimitDocSize"]) * 10 / 13 + 1);
                }

                foreach (var id in new[] { 504, 505 })
                {
                    var asset = FindFixture.AddContent(id, folderId: 590);
                    asset.AssetData = new AssetData { Id = id.ToString(), FileExtension = "txt" };
                    new FindContentStrategy().OnAfterPublishContent(asset, En);
                }

                // The small file is expected as an Asset whose attachment is the Base64 of its
                // bytes; both sides are serialized to JSON so the comparison does not rest on the
                // attachment's own type.
                var document = Assert.IsType<Models.Asset>(find.WaitForDocument("504_1033"));
                Assert.Equal(JsonConvert.SerializeObject(Convert.ToBase64String(File.ReadAllBytes(files[0]))), JsonConvert.SerializeObject(document.Attachment));
                // The oversized file still produces a document, but only as UnstructuredContent.
                Assert.IsType<Models.UnstructuredContent>(find.WaitForDocument("505_1033"));
            }
            finally
            {
                // Runs even when an assertion fails, so the two files do not stay behind for the
                // next run.
                Array.ForEach(files, File.Delete);
            }
        }

        [Fact]
        public void ACatalogEntryIsIndexedWithCommerceDataAndRemovedInEveryLanguage()
        {
            var strategy = new FindCatalogEntryStrategy();
            foreach (var language in new[] { 1033, 1053 })
            {
                // The same entry id is added in languages 1033 and 1053, each with its own catalog
                // row, and published once per language.
                var entry = FindFixture.AddContent(580, language);
                entry.Type = (int)CMSContentType.CatalogEntry;
                entry.XmlConfiguration = new XmlConfigData { Id = 3 };
                CmsStore.CatalogEntries.Add(new EntryData { Id = 580, LanguageId = language, Sku = "SKU-580", ListPrice = 20m, SalePrice = 15m, ImageThumbnail = "/thumbs/580.png" });
                strategy.OnAfterPublish(580, Language(language));
            }

            var document = Assert.IsType<Models.CatalogEntry>(find.WaitForDocument("580_1053"));
            // Price, sale price, SKU and thumbnail come from the catalog row; the two strings come
            // back with " #" after them and the prices without it.
            Assert.Equal((20m, 15m, "SKU-580 #", "/thumbs/580.png #"), (document.ListPrice, document.SalePrice, document.Sku, document.ThumbnailUrl));
            find.WaitForDocument("580_1033");

            // The delete uses language -1 and the content rows are removed between the before and
            // after calls, so the test expects both language documents gone.
            strategy.OnBeforeDelete(580, Language(-1));
            CmsStore.Contents.RemoveAll(c => c.Id == 580);
            strategy.OnAfterDelete(580, Language(-1));
            find.WaitForNoDocument("580_1033");
            find.WaitForNoDocument("580_1053");
        }

        [Fact]
        public void AnImageLibraryItemIsIndexedWithLibraryIdAndTagsAndRemoved()
        {
            CmsStore.Tags.Add(new TagData { Id = 510, Text = "logo", LanguageId = 1033 });
            // The tag assignment points at the library item id 511, while the document id uses the
            // item's content id 512.
            CmsStore.TagAssignments.Add(new TagAssignmentData { TagId = 510, ObjectId = 511, ObjectType = CMSObjectTypes.Library, LanguageId = 1033 });
            var item = new LibraryData { Id = 511, ContentId = 512, LanguageId = 1033, Title = "Logo", FileName = "/images/logo.png", LibraryType = LibraryType.Images };
            CmsStore.LibraryItems.Add(item);
            var strategy = new FindLibraryStrategy();

            strategy.OnAfterAdd(item, En);
            var document = find.WaitForDocument("512_1033");
            // The library id is expected both as the string "511 #" and as the number 511 for
            // filtering, next to the tag text from the store.
            Assert.Equal(("511 #", 511m, "logo #"), (document.LibraryId, document.LibraryIdFilter, document.Tags.Single().Text));

            item.Title = "Logo two";
            strategy.OnAfterUpdate(item, En);
            // The document id stays 512_1033 and only the title changes, which shows that the
            // update replaces the existing document.
            FindFixture.WaitFor(() => find.Documents.Get<Models.Content>("512_1033").Title == "Logo two #", "the updated library item");

            // The item is taken out of the store between the before and after delete calls, as in
            // the catalog test, and the document is then expected gone.
            strategy.OnBeforeDelete(511, En);
            CmsStore.LibraryItems.Remove(item);
            strategy.OnAfterDelete(511, En);
            find.WaitForNoDocument("512_1033");
        }

        [Fact]
        public void ATagDeleteIndexesAgainTheContentAndLibraryItemsThatCarriedIt()
        {
            CmsStore.Tags.Add(new TagData { Id = 520, Text = "sale", LanguageId = 1033 });
            var content = FindFixture.AddContent(521);
            var item = new LibraryData { Id = 522, ContentId = 523, LanguageId = 1033, Title = "Banner", LibraryType = LibraryType.Images };
            CmsStore.LibraryItems.Add(item);
            CmsStore.TagAssignments.Add(new TagAssignmentData { TagId = 520, ObjectId = 521, ObjectType = CMSObjectTypes.Content, LanguageId = 1033 });
            // FindTagStrategy asks for a tag's library items as LibraryItem objects (ContentAdapter reads their tags as Library).
            CmsStore.TagAssignments.Add(new TagAssignmentData { TagId = 520, ObjectId = 522, ObjectType = CMSObjectTypes.LibraryItem, LanguageId = 1033 });
            // Both objects are indexed while still tagged, and the first assertion confirms the
            // tag is on the content document before the delete.
            new FindContentStrategy().OnAfterPublishContent(content, En);
            new FindLibraryStrategy().OnAfterAdd(item, En);
            Assert.Equal("sale #", find.WaitForDocument("521_1033").Tags.Single().Text);
            find.WaitForDocument("523_1033");
            var strategy = new FindTagStrategy();

            // OnBeforeDelete runs while the tag and its assignments are still in the store; they
            // are removed before OnDelete runs.
            strategy.OnBeforeDelete(520, En);
            CmsStore.Tags.RemoveAll(t => t.Id == 520);
            CmsStore.TagAssignments.RemoveAll(a => a.TagId == 520);
            // The title changes after the tag and its assignments are removed, so "Banner two #"
            // can only appear if the library item is indexed again after the delete.
            item.Title = "Banner two";
            strategy.OnDelete(520, En);

            // The content document is expected again but now with no tags, since its assignment
            // went with the tag.
            FindFixture.WaitFor(() => !find.Documents.Get<Models.Content>("521_1033").Tags.Any(), "the content without the tag");
            FindFixture.WaitFor(() => find.Documents.Get<Models.Content>("523_1033").Title == "Banner two #", "the library item indexed again");
        }

        [Fact]
        public void APrivateSettingIndexesAgainTheContentOrTheFolder()
        {
            CmsStore.Folders.Add(new FolderData { Id = 530, Name = "Members" });
            // Content 531 exists in two languages and 532 sits in folder 530; all three are marked
            // private in the store before the events.
            var contents = new[] { FindFixture.AddContent(531), FindFixture.AddContent(531, 1053), FindFixture.AddContent(532, folderId: 530) };
            Array.ForEach(contents, c => c.IsPrivate = true);
            var strategy = new FindPermissionStrategy();

            // A "content" event for 531 is expected to index both language versions, and a
            // "folder" event for 530 the content inside that folder.
            strategy.OnAfterUpdatePrivateSetting(531, "content", true, En);
            strategy.OnAfterUpdatePrivateSetting(530, "folder", true, En);

            Assert.All(new[] { "531_1033", "531_1053", "532_1033" }, id => Assert.True(find.WaitForDocument(id).IsPrivate));
        }
    }
}

// The content processor chain, built as JallavikIndexingApplicationDirector.CreateContentProcessors builds it.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jallavik.Cms.Commerce;
    using Jallavik.Cms.Common;
    using Jallavik.Cms.Find.Adapters;
    using Jallavik.Cms.Find.Logging;
    using Jallavik.Cms.Find.Messages;
    using Jallavik.Cms.Find.Models;
    using Jallavik.Cms.Find.Processors;
    using Jallavik.Cms.Find.Triggers;
    using Xunit;

    /// <summary>
    /// Shares the "Find" collection because the catalog entry test changes the shared CMS store.
    /// </summary>
    [Collection("Find")]
    public class ProcessorChainTests
    {
        private readonly RecordingEmitter indexing = new RecordingEmitter();
        private readonly RecordingEmitter modification = new RecordingEmitter();
        /// <summary>
        /// Tests register type mappings here, and the chain gets its Mapper.
        /// </summary>
        private readonly TypeMapperBuilder types = new TypeMapperBuilder();
        /// <summary>
        /// The asset adapter's callback records each attachment it creates under its path text, so
        /// the asset test can find it.
        /// </summary>
        private readonly Dictionary<string, global::EPiServer.Find.Attachment> attachments = new Dictionary<string, global::EPiServer.Find.Attachment>();

        /// <summary>
        /// The tests below show that the earliest processor that takes the content indexes it. A
        /// catalog entry that also has an XML configuration becomes a product, not a smart form, so
        /// the order here decides the model.
        /// </summary>
        private IContentProcessor Chain()
        {
            var folders = new RootFolderRepository();
            var taxonomies = new NoTaxonomyRepository();
            var tags = new NoTagRepository();
            var assetAdapter = new AssetAdapter(path => attachments[path.ToString()] = new global::EPiServer.Find.Attachment(() => null), new ContentAdapter(folders, taxonomies, tags));
            // Sends its content updates to the modification emitter, not the index emitter.
            var delayed = new DelayedContentChangeTrigger(modification, new ContentMessageFactory(), 0);

            return new ContentProcessorChainBuilder(new NullLogger())
                .AddProcessor(new ProductContentProcessor(indexing, folders, taxonomies, types.Mapper, tags))
                .AddProcessor(new SmartFormContentProcessor(indexing, folders, taxonomies, types.Mapper, tags))
                .AddProcessor(new RawPageBuilderContentProcessor(delayed))
                .AddProcessor(new PageBuilderContentProcessor(indexing, folders, taxonomies, types.Mapper, tags))
                .AddProcessor(new AssetContentProcessor(indexing, assetAdapter, types.Mapper))
                .AddProcessor(new UnstructuredContentProcessor(indexing, folders, taxonomies, types.Mapper, tags))
                .AddProcessor(new NullContentProcessor())
                .Chain;
        }

        /// <summary>
        /// DateModified defaults to a day ago. The fresh page builder test moves it to now, which
        /// alone among these tests yields an update instead of an index.
        /// </summary>
        private static ContentData Data(Action<ContentData> set = null)
        {
            var data = new ContentData { Id = 5, LanguageId = 1033, Title = "Page", Text = "", DateModified = DateTime.Now.AddDays(-1) };
            set?.Invoke(data);
            return data;
        }

        /// <summary>
        /// Checks for exactly one IndexMessage for the plain id 5 in language 1033, not a
        /// type-mapped one, and that nothing went to modification.
        /// </summary>
        private IndexMessage SingleIndexMessage()
        {
            Assert.Empty(modification.Messages);
            var message = Assert.IsType<IndexMessage>(Assert.Single(indexing.Messages));
            Assert.Equal(ContentId.Create("5", 1033), message.Id);
            Assert.IsNotType<TypeMappedContentId>(message.Id);
            return message;
        }

        [Fact]
        public void CatalogEntryWithSmartFormIsIndexedAsProduct()
        {
            // The entry is removed in finally, so it stays out of the store for other tests even
            // when Process throws.
            CmsStore.CatalogEntries.Add(new EntryData { Id = 5, LanguageId = 1033, Sku = "SKU-5", ListPrice = 12m });
            try
            {
                Chain().Process(Data(d =>
                {
                    d.Type = Convert.ToInt32(EkEnumeration.CMSContentType.CatalogEntry);
                    d.XmlConfiguration = new XmlConfigData { Id = 3 };
                }));
            }
            finally
            {
                CmsStore.CatalogEntries.RemoveAll(e => e.Id == 5);
            }

            var entry = Assert.IsType<Models.CatalogEntry>(SingleIndexMessage().Document);
            // The SKU text gets the " #" end mark, while the decimal price is copied as is.
            Assert.Equal("SKU-5 #", entry.Sku);
            Assert.Equal(12m, entry.ListPrice);
        }

        [Fact]
        public void ContentWithXmlConfigurationIsIndexedAsSmartForm()
        {
            Chain().Process(Data(d => d.XmlConfiguration = new XmlConfigData { Id = 3 }));

            var form = Assert.IsType<SmartForm>(SingleIndexMessage().Document);
            Assert.Equal(3, form.XmlConfigId);
        }

        [Fact]
        public void ScrapedPageBuilderPageIsIndexedWithItsText()
        {
            // A page builder page with plain text and yesterday's date is indexed directly, its
            // text becoming Body with the end mark.
            Chain().Process(Data(d =>
            {
                d.SubType = EkEnumeration.CMSContentSubtype.PageBuilderData;
                d.Text = "rendered page";
            }));

            var page = Assert.IsType<PageBuilder>(SingleIndexMessage().Document);
            Assert.Equal("rendered page #", page.Body);
        }

        [Fact]
        public void FreshUnscrapedPageBuilderPageIsSentBackAsUpdate()
        {
            // This markup text together with a modification time of now makes the chain send an
            // update through the delayed trigger instead of indexing.
            Chain().Process(Data(d =>
            {
                d.SubType = EkEnumeration.CMSContentSubtype.PageBuilderData;
                d.Text = "<html>51033Page</html>";
                d.DateModified = DateTime.Now;
            }));

            Assert.Empty(indexing.Messages);
            var update = Assert.IsType<ContentUpdatedMessage>(Assert.Single(modification.Messages));
            Assert.Equal(ContentId.Create("5", 1033), update.Content);
        }

        [Fact]
        public void ContentWithAssetIsIndexedAsAssetWithItsFile()
        {
            // The attachment path ends with the asset id and file extension, "a1b2.pdf". The Asset
            // document holds the very attachment object that the callback created.
            Chain().Process(Data(d => d.AssetData = new AssetData { Id = "a1b2", FileExtension = "pdf" }));

            var asset = Assert.IsType<Asset>(SingleIndexMessage().Document);
            var file = Assert.Single(attachments);
            Assert.EndsWith("a1b2.pdf", file.Key);
            Assert.Same(file.Value, asset.Attachment);
        }

        [Fact]
        public void OtherContentIsIndexedAsUnstructured()
        {
            Chain().Process(Data());

            var content = Assert.IsType<UnstructuredContent>(SingleIndexMessage().Document);
            Assert.Equal("5", content.Id);
            Assert.Equal("Page #", content.Title);
        }

        [Fact]
        public void NullContentEmitsNothing()
        {
            // Null content emits nothing on either emitter.
            Chain().Process(null);

            Assert.Empty(indexing.Messages);
            Assert.Empty(modification.Messages);
        }

        [Fact]
        public void MappedContentIsIndexedTwiceLinkedByReference()
        {
            var custom = new Uri("http://custom/");
            // The registered mapping turns any content into the same Uri object.
            types.Register(d => custom);

            Chain().Process(Data());

            // The first message carries the mapped object under "custom_5_1033". The second
            // carries the normal UnstructuredContent under "5_1033", whose Reference.Id points
            // back to the mapped id.
            var messages = indexing.Messages.Cast<IndexMessage>().ToList();
            Assert.Equal(2, messages.Count);
            Assert.Same(custom, messages[0].Document);
            Assert.IsType<TypeMappedContentId>(messages[0].Id);
            Assert.Equal("custom_5_1033", messages[0].Id.ToString());
            var content = Assert.IsType<UnstructuredContent>(messages[1].Document);
            Assert.Equal("5_1033", messages[1].Id.ToString());
            Assert.Equal("custom_5_1033", content.Reference.Id);
        }

        [Fact]
        public void MappingToTheChosenModelIsIndexedOnceAsCustom()
        {
            // The mapping returns the same model type the chain picks for content with an XML
            // configuration. So only one message goes out, keyed by the type-mapped id.
            types.Register(d => new SmartForm());

            Chain().Process(Data(d => d.XmlConfiguration = new XmlConfigData { Id = 3 }));

            var message = Assert.IsType<IndexMessage>(Assert.Single(indexing.Messages));
            Assert.IsType<SmartForm>(message.Document);
            Assert.Equal(TypeMappedContentId.Create("5", 1033), message.Id);
        }
    }
}

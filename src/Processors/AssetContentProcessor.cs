using System;
using System.IO;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Models;
using Jallavik.Messaging;
using System.Configuration;
using Jallavik.Storage;

namespace Jallavik.Cms.Find.Processors
{
    /// <summary>
    /// Content processor for assets.
    /// </summary>
    public class AssetContentProcessor : IndexingContentProcessor
    {
        private readonly AssetAdapter assetAdapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetContentProcessor"/> class.
        /// </summary>
        /// <param name="emitter">The emitter.</param>
        /// <param name="assetAdapter">The adapter.</param>
        /// <param name="typeMapper">The type mapper.</param>
        public AssetContentProcessor(IMessageEmitter emitter, AssetAdapter assetAdapter, TypeMapper typeMapper) : base(emitter, typeMapper)
        {
            this.assetAdapter = assetAdapter;
        }

        /// <summary>
        /// Performs processing for asset content.
        /// </summary>
        /// <param name="contentData">The content to process.</param>
        public override void Process(ContentData contentData)
        {
            if (CanProcess(contentData))
            {
                object typed = MapToCustomType(contentData);
                // When the mapped type is not an Asset, a fresh Asset is adapted and indexed
                // alongside the mapped object.
                Asset asset = typed as Asset ?? new Asset();

                Adapt(contentData, asset);

                Index(asset, typed);
                // Handled content stops here and does not reach the successor.
                return;
            }

            // Content this processor rejects goes to the successor, or to a do-nothing processor
            // when none is set.
            Next.Process(contentData);
        }

        /// <summary>
        /// Adapts the specified content to the asset model.
        /// </summary>
        /// <param name="contentData">The content to adapt.</param>
        /// <param name="asset">The asset to adapt to.</param>
        private void Adapt(ContentData contentData, Asset asset)
        {
            assetAdapter.Adapt(contentData, asset);
        }
        /// <summary>
        /// Determines whether this instance [can process] the specified content.
        /// </summary>
        /// <param name="contentData">The content.</param>
        /// <returns><c>true</c> if this instance [can process] the specified content; otherwise, <c>false</c>.</returns>
        protected bool CanProcess(ContentData contentData)
        {
            if (contentData == null)
            {
                return false;
            }
            var isTooLarge = false;
            
            if(!string.IsNullOrWhiteSpace(contentData.AssetData.Id))
            {
                // get the full path to the asset we are going to index.
                var rootPath = AppDomain.CurrentDomain.BaseDirectory;
                // get the relative path to the assets folder from the web root
                var baseAssetPath = ConfigurationManager.AppSettings["ek_assetPath"] ?? "/assets/";
                var fileLengthLimit = ConfigurationManager.AppSettings["ek_EpiFindLimitDocSize"] ?? "52428800";
                AssetPath imgPath = assetAdapter.GetAssetPath(contentData);

                // The asset path is converted to the platform separator and stripped of leading
                // and trailing separators, because Path.Combine drops every earlier part when a
                // later one starts with a separator.
                var fullPath = Path.Combine(rootPath, baseAssetPath.Replace('/', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar), imgPath.ToString());
                if(StorageHelper.Exists(fullPath))
                {
                    // The length is inflated by 1.3 before comparing. With the default limit of
                    // 52428800, a file over about 40329846 bytes is rejected. A non-numeric limit
                    // setting makes Int64.Parse throw.
                    isTooLarge = StorageHelper.Length(fullPath) * 1.3 > Int64.Parse(fileLengthLimit);
                }
                

                
                // A file that does not exist on disk is not size-checked, so it is still accepted.
                return !isTooLarge; // if the file is not too large, we should return true;
            }
            

            // Content with an empty or whitespace asset id is never handled here.
            return false;
        }
    }
}

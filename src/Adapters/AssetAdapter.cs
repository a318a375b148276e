/*
 * Turns CMS content data into an Asset search model. The shared content adapter fills the common
 * fields first. The attachment is then fetched through the injected provider, keyed by a path
 * built from the folder's id path, the asset id and its file extension. Last, string properties
 * get an end character added.
 */
using System;
using EPiServer.Find;

using Jallavik.Cms;
using Jallavik.Cms.Common;
using static Jallavik.Cms.Common.EkEnumeration;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Adapters
{
    public class AssetAdapter
    {
        private ContentAdapter contentAdapter;
        private Func<AssetPath, Attachment> attachmentProvider;

        public AssetAdapter(Func<AssetPath, Attachment> attachmentProvider, ContentAdapter contentAdapter)
        {
            this.contentAdapter = contentAdapter;
            this.attachmentProvider = attachmentProvider;
        }

        public Asset Adapt(ContentData content)
        {
            return Adapt(content, new Asset());
        }

        public Asset Adapt(ContentData content, Asset asset)
        {
            Asset adaption = contentAdapter.Adapt<Asset>(content, asset);

            // The path needs the Folder that the content adapter filled in, so it can only be
            // built after the call above.
            AssetPath path = AssetPath.Create(adaption.Folder.IdPath, content.AssetData.Id, content.AssetData.FileExtension);
            adaption.Attachment = attachmentProvider(path);

            Jallavik.Cms.Find.Mapping.FieldMappingUtility.AddEndCharacterToStringProperty(adaption);
            return adaption;
        }

        public AssetPath GetAssetPath(ContentData content)
        {
            // A full adaptation runs here only to get the folder id path; no attachment is
            // fetched.
            Asset adaption = contentAdapter.Adapt<Asset>(content, new Asset());

            return AssetPath.Create(adaption.Folder.IdPath, content.AssetData.Id, content.AssetData.FileExtension);
        }
    }
}

// Stand-in for the Jallavik CMS (host program): strategy base classes, event arguments, eSync and permission types.
using Jallavik.Cms.Common;
using Jallavik.Cms.CoreService;

namespace Jallavik.Cms.Extensibility
{
    public class CmsEventArgs
    {
        public EkRequestInformation RequestInformation { get; set; } = new EkRequestInformation();
    }

    public abstract class ContentStrategy
    {
        public virtual void OnAfterPublishContent(ContentData contentData, CmsEventArgs eventArgs) { }
        public virtual void OnAfterUpdateContent(ContentData contentData, CmsEventArgs eventArgs) { }
        public virtual void OnBeforeDeleteContent(long id, CmsEventArgs eventArgs) { }
        public virtual void OnAfterDeleteContent(long id, CmsEventArgs eventArgs) { }
    }

    public abstract class FolderStrategy
    {
        public virtual void OnAfterUpdateFolder(FolderData folderData, CmsEventArgs eventArgs) { }
        public virtual void OnBeforeDeleteFolder(long id, CmsEventArgs eventArgs) { }
        public virtual void OnAfterCopy(long oldFolderId, long newFolderId, CmsEventArgs eventArgs) { }
        public virtual void OnAfterMove(long folderId, CmsEventArgs eventArgs) { }
    }

    public abstract class LibraryStrategy
    {
        public virtual void OnAfterAdd(LibraryData libraryData, CmsEventArgs eventArgs) { }
        public virtual void OnAfterUpdate(LibraryData libraryData, CmsEventArgs eventArgs) { }
        public virtual void OnBeforeDelete(long id, CmsEventArgs eventArgs) { }
        public virtual void OnAfterDelete(long id, CmsEventArgs eventArgs) { }
    }

    public abstract class MetaDataStrategy
    {
        public virtual void OnAfterMetaTypeAdded(MetaTypeBaseData metaType, CmsEventArgs eventArgs) { }
        public virtual void OnAfterMetaTypeEdited(MetaTypeBaseData metaType, CmsEventArgs eventArgs) { }
        public virtual void OnAfterMetaTypeDeleted(long metaTypeId, CmsEventArgs eventArgs) { }
    }

    public abstract class PermissionStrategy
    {
        public virtual void OnAfterUpdatePrivateSetting(long itemId, string requestType, bool enable, CmsEventArgs eventArgs) { }
    }

    public abstract class TagStrategy
    {
        public virtual void OnAdd(TagData tagData, CmsEventArgs eventArgs) { }
        public virtual void OnUpdate(TagData tagData, CmsEventArgs eventArgs) { }
        public virtual void OnAfterObjectTagged(TagAssignmentData tagAssignment, CmsEventArgs eventArgs) { }
        public virtual void OnAfterObjectTagDeleted(long tagId, long objectId, EkEnumeration.CMSObjectTypes objectType, long userId, CmsEventArgs eventArgs) { }
        public virtual void OnBeforeDelete(long id, CmsEventArgs eventArgs) { }
        public virtual void OnDelete(long id, CmsEventArgs eventArgs) { }
    }

    public abstract class TaxonomyStrategy
    {
        public virtual void OnAfterAdd(TaxonomyData taxonomyData, CmsEventArgs eventArgs) { }
        public virtual void OnAfterUpdate(TaxonomyData taxonomyData, CmsEventArgs eventArgs) { }
        public virtual void OnAfterDelete(long id, int languageId, CmsEventArgs eventArgs) { }
        public virtual void OnAfterCopy(long sourceId, long newId, int languageId, bool deleteSource, CmsEventArgs eventArgs) { }
        public virtual void OnAfterAssignItem(TaxonomyRequest request, CmsEventArgs eventArgs) { }
        public virtual void OnAfterAssignItem(TaxonomySyncRequest request, CmsEventArgs eventArgs) { }
        public virtual void OnAfterRemoveItem(TaxonomyRequest request, CmsEventArgs eventArgs) { }
        public virtual void OnAfterRemoveItem(TaxonomySyncRequest request, CmsEventArgs eventArgs) { }
    }

    public abstract class ESyncNotificationStrategy
    {
        public virtual void OnAfterESyncRunCompleteFromLocal(SyncSpecificDetails details, SyncProfile syncProfile) { }
        public virtual void OnAfterESyncRunCompleteFromPeer(PeerServerDetails peerDetails, SyncSpecificDetails details, SyncProfile syncProfile) { }
    }
}

namespace Jallavik.Cms.Extensibility.Commerce
{
    public abstract class CatalogEntryStrategy
    {
        public virtual void OnAfterPublish(long entryId, CmsEventArgs eventArgs) { }
        public virtual void OnBeforeDelete(long entryId, CmsEventArgs eventArgs) { }
        public virtual void OnAfterDelete(long entryId, CmsEventArgs eventArgs) { }
    }
}

namespace Jallavik.Cms.ContentAPI
{
    public enum PermissionResultType
    {
        Content,
        Folder
    }
}

namespace Jallavik.Cms.CoreService
{
    public enum SyncDirection
    {
        LocalToPeer,
        PeerToLocal,
        Bidirectional
    }

    public class PeerServerDetails
    {
    }

    public class SyncSpecificDetails
    {
    }

    public class SyncConfig
    {
        public SyncDirection? Direction { get; set; }
    }

    public class SiteConfig
    {
        public string WebSiteRootUrl { get; set; }
    }

    public class SyncProfile
    {
        public SyncConfig SyncConfig { get; set; } = new SyncConfig();
        public SiteConfig LocalSiteConfig { get; set; } = new SiteConfig();
        public SiteConfig RemoteSiteConfig { get; set; } = new SiteConfig();
    }
}

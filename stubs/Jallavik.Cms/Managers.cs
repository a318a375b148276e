// Stand-in for the Jallavik CMS (host program): content, library, folder, taxonomy, tag, user-group and catalog managers over CmsStore.
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Content
{
    public interface IContentManager
    {
        List<ContentData> GetList(ContentCriteria criteria);
        List<ContentData> GetList(ContentTaxonomyCriteria criteria);
        List<TaxonomyData> GetAssignedTaxonomyList(long contentId, int languageId);
    }

    public interface ILibraryManager
    {
        List<LibraryData> GetList(LibraryCriteria criteria);
        LibraryData GetLibraryItemByContentId(long contentId, int languageId);
    }

    public class LibraryManager : ILibraryManager
    {
        public List<LibraryData> GetList(LibraryCriteria criteria) =>
            CmsQuery.Run(CmsStore.LibraryItems.ToArray(), criteria, (l, p) => p switch
            {
                LibraryProperty.Id => l.Id,
                LibraryProperty.ParentId => l.ParentId,
                LibraryProperty.LanguageId => l.LanguageId,
                LibraryProperty.LibraryType => l.LibraryType,
                _ => CmsQuery.Option
            });

        public LibraryData GetLibraryItemByContentId(long contentId, int languageId) =>
            CmsStore.LibraryItems.ToArray().FirstOrDefault(l => l.ContentId == contentId && l.LanguageId == languageId);
    }
}

namespace Jallavik.Cms.Framework.Content
{
    using Jallavik.Cms.Content;

    public class ContentManager : IContentManager
    {
        public EkRequestInformation RequestInformation { get; set; } = new EkRequestInformation();

        public List<ContentData> GetList(ContentCriteria criteria) =>
            CmsQuery.Run(CmsStore.Contents.ToArray(), criteria, (c, p) => Field(c, p, criteria.FolderRecursive),
                c => Field(c, criteria.OrderByField, false));

        public List<ContentData> GetList(ContentTaxonomyCriteria criteria)
        {
            var assignments = CmsStore.TaxonomyAssignments.ToArray();
            var taxonomies = CmsStore.Taxonomies.ToArray();
            bool Assigned(ContentData c, long taxonomyId, bool includeChildren) => assignments.Any(a =>
                a.ContentId == c.Id && a.LanguageId == c.LanguageId && (a.TaxonomyId == taxonomyId || includeChildren
                && taxonomies.Where(t => t.Id == a.TaxonomyId).Any(t => t.IdPath.Split('/').Contains(taxonomyId.ToString()))));

            var contents = CmsStore.Contents.ToArray()
                .Where(c => criteria.TaxonomyGroupFilters.All(g => g.Taxonomies.Any(t => Assigned(c, t.TaxonomyId, t.IncludeChildren))));
            return CmsQuery.Run(contents, criteria, (c, p) => Field(c, p, false));
        }

        public List<TaxonomyData> GetAssignedTaxonomyList(long contentId, int languageId)
        {
            var ids = CmsStore.TaxonomyAssignments.ToArray()
                .Where(a => a.ContentId == contentId && a.LanguageId == languageId).Select(a => a.TaxonomyId).ToList();
            return CmsStore.Taxonomies.ToArray().Where(t => t.LanguageId == languageId && ids.Contains(t.Id)).ToList();
        }

        private static object Field(ContentData c, ContentProperty property, bool folderRecursive) => property switch
        {
            ContentProperty.Id => c.Id,
            ContentProperty.LanguageId => c.LanguageId,
            ContentProperty.FolderId => folderRecursive ? FolderAndAncestors(c.FolderId) : (object)c.FolderId,
            ContentProperty.IsSearchable => c.IsSearchable,
            ContentProperty.Status => c.Status,
            ContentProperty.DateModified => c.DateModified,
            _ => CmsQuery.Option
        };

        private static long[] FolderAndAncestors(long folderId)
        {
            var folder = CmsStore.Folders.ToArray().FirstOrDefault(f => f.Id == folderId);
            return folder == null ? new[] { folderId } : folder.FolderIdWithPath.Split('/').Where(s => s != "").Select(long.Parse).Concat(new[] { 0L }).ToArray();
        }
    }
}

namespace Jallavik.Cms.Organization
{
    public interface IFolderManager
    {
        List<FolderData> GetList(FolderCriteria criteria);
    }

    public interface ITaxonomyManager
    {
        List<TaxonomyData> GetList(TaxonomyCriteria criteria);
    }

    public class FolderManager : IFolderManager
    {
        // This store keeps no XML configuration per folder: FolderXmlConfigId is accepted and not applied.
        public List<FolderData> GetList(FolderCriteria criteria) =>
            CmsQuery.Run(CmsStore.Folders.ToArray(), criteria, (f, p) => p switch
            {
                FolderProperty.Id => f.Id,
                FolderProperty.ParentId => f.ParentId,
                FolderProperty.FolderType => f.FolderType,
                _ => CmsQuery.Option
            });
    }

    public class TaxonomyManager : ITaxonomyManager
    {
        public List<TaxonomyData> GetList(TaxonomyCriteria criteria) =>
            CmsQuery.Run(CmsStore.Taxonomies.ToArray(), criteria, (t, p) => p switch
            {
                TaxonomyProperty.Id => t.Id,
                TaxonomyProperty.ParentId => t.ParentId,
                TaxonomyProperty.Language => t.LanguageId,
                _ => CmsQuery.Option
            });
    }
}

namespace Jallavik.Cms.Community
{
    using static Jallavik.Cms.Common.EkEnumeration;

    public interface ITag
    {
        List<TagData> GetObjectTags(long objectId, CMSObjectTypes objectType, int languageId);
        List<long> GetRelatedObjectsByTag(long tagId, CMSObjectTypes objectType);
        TagData GetTag(long tagId);
    }

    public class TagManager : ITag
    {
        public List<TagData> GetObjectTags(long objectId, CMSObjectTypes objectType, int languageId)
        {
            var ids = CmsStore.TagAssignments.ToArray()
                .Where(a => a.ObjectId == objectId && a.ObjectType == objectType && a.LanguageId == languageId).Select(a => a.TagId).ToList();
            return CmsStore.Tags.ToArray().Where(t => ids.Contains(t.Id)).ToList();
        }

        public List<long> GetRelatedObjectsByTag(long tagId, CMSObjectTypes objectType) =>
            CmsStore.TagAssignments.ToArray().Where(a => a.TagId == tagId && a.ObjectType == objectType).Select(a => a.ObjectId).Distinct().ToList();

        public TagData GetTag(long tagId) => CmsStore.Tags.ToArray().FirstOrDefault(t => t.Id == tagId);
    }
}

namespace Jallavik.Cms.User
{
    public interface IUserGroup
    {
        EkRequestInformation RequestInformation { get; }
        List<UserGroupData> GetListForUser(long userId, EkEnumeration.GroupOrderBy orderBy);
    }

    public class UserGroupManager : IUserGroup
    {
        public EkRequestInformation RequestInformation { get; set; } = new EkRequestInformation();

        public List<UserGroupData> GetListForUser(long userId, EkEnumeration.GroupOrderBy orderBy)
        {
            var groupIds = CmsStore.Users.ToArray().FirstOrDefault(u => u.Id == userId)?.GroupIds ?? new List<long>();
            var groups = CmsStore.Groups.ToArray().Where(g => groupIds.Contains(g.Id));
            return groups.OrderBy(g => g.Id).ToList();
        }
    }
}

namespace Jallavik.Cms.Commerce
{
    public class EntryData
    {
        public long Id { get; set; }
        public int LanguageId { get; set; }
        public string Sku { get; set; }
        public decimal ListPrice { get; set; }
        public decimal SalePrice { get; set; }
        public string ImageThumbnail { get; set; }
    }

    public class CatalogEntry
    {
        public EntryData GetItemEdit(long entryId, int languageId, bool staged) =>
            CmsStore.CatalogEntries.ToArray().FirstOrDefault(e => e.Id == entryId && e.LanguageId == languageId);
    }
}

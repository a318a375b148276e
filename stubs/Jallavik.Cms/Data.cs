// Stand-in for the Jallavik CMS (host program): the data classes the managers hand out.
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Common;

namespace Jallavik.Cms
{
    public class CmsData<T>
    {
        public long Id { get; set; }
    }

    public class ContentBaseData : CmsData<ContentBaseData>
    {
        public int LanguageId { get; set; }
    }

    public class ContentData : ContentBaseData
    {
        public string Title { get; set; }
        public string Teaser { get; set; }
        public string Html { get; set; }
        public string Text { get; set; } = "";
        public string Quicklink { get; set; }
        public string Path { get; set; }
        public string Status { get; set; } = "A";
        public long FolderId { get; set; }
        public string FolderName { get; set; }
        public string EditorFirstName { get; set; }
        public string EditorLastName { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime DateModified { get; set; } = DateTime.Now;
        public DateTime ExpireDate { get; set; } = DateTime.MaxValue;
        public DateTime? GoLiveDate { get; set; }
        public EkEnumeration.EndDateActionType EndDateActionType { get; set; }
        public int Type { get; set; } = (int)EkEnumeration.CMSContentType.Content;
        public EkEnumeration.CMSContentSubtype SubType { get; set; }
        public bool IsPrivate { get; set; }
        public bool? IsSearchable { get; set; } = true;
        public AssetData AssetData { get; set; } = new AssetData();
        public XmlConfigData XmlConfiguration { get; set; }
    }

    public class AssetData
    {
        public string Id { get; set; }
        public string FileExtension { get; set; }
    }

    public class XmlConfigData
    {
        public long Id { get; set; }
    }

    public class FolderData
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string Name { get; set; }
        public int FolderType { get; set; }
        public bool PrivateContent { get; set; }
        public string FolderIdWithPath => "/" + string.Concat(Ancestry().Select(f => f.Id + "/"));
        public string NameWithPath => "/" + string.Concat(Ancestry().Select(f => f.Name + "/"));

        private IEnumerable<FolderData> Ancestry()
        {
            var all = CmsStore.Folders.ToArray();
            return CmsQuery.Ancestry(this, f => f.Id == 0 ? null : all.FirstOrDefault(p => p.Id == f.ParentId)).Where(f => f.Id != 0);
        }
    }

    public class LibraryData
    {
        public long Id { get; set; }
        public long ContentId { get; set; }
        public int LanguageId { get; set; }
        public long ParentId { get; set; }
        public string Title { get; set; }
        public string Teaser { get; set; }
        public string Html { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public string EditorFirstName { get; set; }
        public string EditorLastName { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public string LastEditDate { get; set; } = DateTime.Now.ToString("s");
        public LibraryType LibraryType { get; set; }
        public int ContentType { get; set; } = (int)EkEnumeration.CMSContentType.LibraryItem;
        public EkEnumeration.CMSContentSubtype ContentSubType { get; set; }
        public bool Searchable { get; set; } = true;
    }

    public class MetaTypeBaseData
    {
        public long Id { get; set; }
    }

    public class TagData
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public int LanguageId { get; set; }
    }

    public class TaxonomyData
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string Name { get; set; }
        public int LanguageId { get; set; }
        public EkEnumeration.TaxonomyType TaxonomyType { get; set; }
        public string Path => string.Concat(Ancestry().Select(t => "\\" + t.Name));
        public string IdPath => string.Concat(Ancestry().Select(t => "/" + t.Id));

        private IEnumerable<TaxonomyData> Ancestry()
        {
            var all = CmsStore.Taxonomies.ToArray();
            return CmsQuery.Ancestry(this, t => all.FirstOrDefault(p => p.Id == t.ParentId && p.LanguageId == t.LanguageId)
                ?? all.FirstOrDefault(p => p.Id == t.ParentId));
        }
    }

    public class TaxonomyAssignmentData
    {
        public long TaxonomyId { get; set; }
        public long ContentId { get; set; }
        public int LanguageId { get; set; }
    }

    public class TaxonomyRequest
    {
        public EkEnumeration.TaxonomyItemType TaxonomyItemType { get; set; }
        public int TaxonomyLanguage { get; set; }
        public string TaxonomyIdList { get; set; }
    }

    public class TaxonomySyncRequest
    {
        public EkEnumeration.TaxonomyType TaxonomyType { get; set; }
        public string SyncIdList { get; set; }
    }

    public class UserGroupData
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class UserData
    {
        public long Id { get; set; }
        public string UserName { get; set; }
        public List<long> GroupIds { get; set; } = new List<long>();
    }

    public class TagAssignmentData
    {
        public long TagId { get; set; }
        public long ObjectId { get; set; }
        public EkEnumeration.CMSObjectTypes ObjectType { get; set; }
        public int LanguageId { get; set; }
    }
}

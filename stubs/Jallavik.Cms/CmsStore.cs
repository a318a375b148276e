// Stand-in for the Jallavik CMS (host program): the in-memory store behind every manager.
using System.Collections.Generic;
using Jallavik.Cms.Commerce;

namespace Jallavik.Cms
{
    public static class CmsStore
    {
        public static int ContentLanguage;
        public static long UserId;
        public static readonly List<ContentData> Contents = new List<ContentData>();
        public static readonly List<FolderData> Folders = new List<FolderData>();
        public static readonly List<TaxonomyData> Taxonomies = new List<TaxonomyData>();
        public static readonly List<TaxonomyAssignmentData> TaxonomyAssignments = new List<TaxonomyAssignmentData>();
        public static readonly List<TagData> Tags = new List<TagData>();
        public static readonly List<TagAssignmentData> TagAssignments = new List<TagAssignmentData>();
        public static readonly List<LibraryData> LibraryItems = new List<LibraryData>();
        public static readonly List<UserData> Users = new List<UserData>();
        public static readonly List<UserGroupData> Groups = new List<UserGroupData>();
        public static readonly List<LanguageData> Languages = new List<LanguageData>();
        public static readonly List<EntryData> CatalogEntries = new List<EntryData>();

        static CmsStore()
        {
            Reset();
        }

        public static void Reset()
        {
            ContentLanguage = 1033;
            UserId = 1;
            foreach (var list in new System.Collections.IList[] { Contents, Folders, Taxonomies, TaxonomyAssignments, Tags, TagAssignments,
                LibraryItems, Users, Groups, Languages, CatalogEntries })
            {
                list.Clear();
            }

            Folders.Add(new FolderData { Id = 0, Name = "Root" });
            Languages.Add(new LanguageData { Id = 1033, BrowserCode = "en-US" });
            Groups.Add(new UserGroupData { Id = 1, Name = "Administrators" });
            Users.Add(new UserData { Id = 1, UserName = "admin", GroupIds = { 1 } });
        }
    }
}

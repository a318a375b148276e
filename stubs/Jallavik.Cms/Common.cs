// Stand-in for the Jallavik CMS (host program): enumerations and the criteria the managers answer.
using System.Collections.Generic;

namespace Jallavik.Cms.Common
{
    public static class EkEnumeration
    {
        public enum CMSContentType
        {
            Content = 1,
            LibraryItem = 7,
            CatalogEntry = 3333
        }

        public enum CMSContentSubtype
        {
            Content = 0,
            PageBuilderData = 1
        }

        public enum CMSObjectTypes
        {
            Content = 1,
            Library = 2,
            LibraryItem = 3
        }

        public enum GroupOrderBy
        {
            Id
        }

        public enum TaxonomyItemType
        {
            Library,
            LibraryImage,
            LibraryMedia,
            LibraryZip,
            LibraryDocument,
            Package,
            Blog,
            Catalog,
            Forum
        }

        public enum TaxonomyType
        {
            Content,
            DiscussionBoard
        }

        public enum EndDateActionType
        {
            NoAction = 0,
            Expire = 1,
            Display = 2,
            RefreshReport = 3
        }
    }

    public enum CriteriaFilterOperator
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        In
    }

    public enum ContentProperty
    {
        Id,
        LanguageId,
        FolderId,
        IsSearchable,
        Status,
        DateModified,
        ReturnMetadata
    }

    public enum FolderProperty
    {
        Id,
        ParentId,
        FolderType,
        FolderXmlConfigId
    }

    public enum LibraryProperty
    {
        Id,
        ParentId,
        LanguageId,
        LibraryType,
        LanguageInvariant
    }

    public enum TaxonomyProperty
    {
        Id,
        ParentId,
        Language
    }

    public enum LibraryType
    {
        Images
    }

    public abstract class CmsCriteria<TProperty>
    {
        internal readonly List<(TProperty Field, CriteriaFilterOperator Operator, object Value)> Conditions =
            new List<(TProperty, CriteriaFilterOperator, object)>();

        public PagingInfo PagingInfo { get; set; } = new PagingInfo();

        public void AddFilter(TProperty field, CriteriaFilterOperator filterOperator, object value)
        {
            Conditions.Add((field, filterOperator, value));
        }
    }

    public class ContentCriteria : CmsCriteria<ContentProperty>
    {
        public ContentProperty OrderByField { get; set; } = ContentProperty.Id;
        public bool FolderRecursive { get; set; }
        public bool ReturnMetadata { get; set; }
    }

    public class ContentTaxonomyCriteria : CmsCriteria<ContentProperty>
    {
        public List<ContentTaxonomyFilterGroup> TaxonomyGroupFilters { get; } = new List<ContentTaxonomyFilterGroup>();
    }

    public class ContentTaxonomyFilterGroup
    {
        internal readonly List<(long TaxonomyId, bool IncludeChildren)> Taxonomies = new List<(long, bool)>();

        public void AddFilter(long taxonomyId, bool includeChildren)
        {
            Taxonomies.Add((taxonomyId, includeChildren));
        }
    }

    public class FolderCriteria : CmsCriteria<FolderProperty>
    {
    }

    public class LibraryCriteria : CmsCriteria<LibraryProperty>
    {
    }

    public class TaxonomyCriteria : CmsCriteria<TaxonomyProperty>
    {
    }
}

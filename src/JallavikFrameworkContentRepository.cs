/*
 * Reads searchable CMS content and image library items and returns them as ContentData, using
 * content and library managers created on demand from injected factories. The list methods are
 * lazy iterators that page through results 20 at a time until the current page passes the reported
 * total. TransferContent converts library items to LibraryContentData. Single-item lookups take
 * the first match or return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Content;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Find
{
    public class JallavikFrameworkContentRepository : IJallavikContentRepository
    {
        /// <summary>
        /// Page size for every paged query below, which is the number of items asked for in each
        /// manager call.
        /// </summary>
        private const int RecordsPerPage = 20;

        /// <summary>
        /// The factories are invoked on each query, including each page, so no manager instance is
        /// held between calls.
        /// </summary>
        private readonly Func<IContentManager> constructContentManager;
        private readonly Func<ILibraryManager> libraryManager;

        public JallavikFrameworkContentRepository(Func<IContentManager> contentManagerFactory, Func<ILibraryManager> libraryManagerFactory)
        {
            constructContentManager = contentManagerFactory;
            libraryManager = libraryManagerFactory;
        }

        /// <summary>
        /// Returns only the searchable version matching both the id and the language, or null.
        /// </summary>
        public ContentData Get(ContentId id)
        {
            return GetPublishedContent(id);
        }

        /// <summary>
        /// Nothing runs until enumeration starts. The filters keep searchable items with a positive
        /// id and language in the folder and, through FolderRecursive, its subfolders, ordered by
        /// modification date.
        /// </summary>
        public IEnumerable<ContentData> GetByFolder(FolderId id)
        {
            var criteria = new ContentCriteria
            {
                PagingInfo = new PagingInfo(RecordsPerPage, 1),
                FolderRecursive = true
            };
            criteria.AddFilter(ContentProperty.FolderId, CriteriaFilterOperator.EqualTo, id.Id);
            criteria.AddFilter(ContentProperty.IsSearchable, CriteriaFilterOperator.EqualTo, true);
            criteria.AddFilter(ContentProperty.LanguageId, CriteriaFilterOperator.GreaterThan, 0);
            criteria.AddFilter(ContentProperty.Id, CriteriaFilterOperator.GreaterThan, 0);
            criteria.AddFilter(ContentProperty.ReturnMetadata, CriteriaFilterOperator.EqualTo, true);
            criteria.OrderByField = ContentProperty.DateModified;

            // The do-while makes at least one GetList call, and TotalPages is read after it. If
            // TotalPages reads 3, pages 1, 2 and 3 are fetched and CurrentPage 4 ends the loop.
            do
            {
                foreach (var content in constructContentManager().GetList(criteria))
                {
                    yield return content;
                }

                criteria.PagingInfo.CurrentPage++;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }

        /// <summary>
        /// Limits results to content with status "A" that belongs to the one taxonomy in the filter
        /// group; paging works as in GetByFolder.
        /// </summary>
        public IEnumerable<ContentData> GetByCategory(TaxonomyId identifier)
        {
            var criteria = new ContentTaxonomyCriteria
            {
                PagingInfo = new PagingInfo(RecordsPerPage, 1)
            };

            criteria.AddFilter(ContentProperty.Status, CriteriaFilterOperator.EqualTo, "A");

            var taxonomyGroup = new ContentTaxonomyFilterGroup();
            taxonomyGroup.AddFilter(identifier.Id, false);
            criteria.TaxonomyGroupFilters.Add(taxonomyGroup);

            do
            {
                foreach (var content in constructContentManager().GetList(criteria))
                {
                    yield return content;
                }
                
                criteria.PagingInfo.CurrentPage++;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }

        /// <summary>
        /// This query is not paged, and FirstOrDefault takes the first match.
        /// </summary>
        private ContentData GetPublishedContent(ContentId identifier)
        {
            var criteria = new ContentCriteria
            {
                ReturnMetadata = true
            };

            criteria.AddFilter(ContentProperty.Id, CriteriaFilterOperator.EqualTo, identifier.Id);
            criteria.AddFilter(ContentProperty.LanguageId, CriteriaFilterOperator.EqualTo, identifier.Language);
            criteria.AddFilter(ContentProperty.IsSearchable, CriteriaFilterOperator.EqualTo, true);
            return constructContentManager().GetList(criteria).FirstOrDefault();
        }

        /// <summary>
        /// Returns null in three cases: the content id is not a whole number, there is no library
        /// item for it in that language, or the item is not an image.
        /// </summary>
        public ContentData GetLibraryContentByContentId(string contentId, int languageId)
        {
            long identifier;
            if (long.TryParse(contentId, out identifier))
            {
                var libraryContent = libraryManager().GetLibraryItemByContentId(identifier, languageId);
                if (libraryContent == null)
                    return null;

                if (libraryContent.LibraryType != LibraryType.Images)
                    return null;

                return TransferContent(libraryContent);
            }

            return null;
        }

        /// <summary>
        /// Matches only image items with the language-invariant flag '1' and a positive language
        /// whose library id is in the given set. Each result is converted by TransferContent as it
        /// is yielded.
        /// </summary>
        public IEnumerable<ContentData> GetLibraryItemsByIds(IEnumerable<long> libraryIds)
        {
            var criteria = new LibraryCriteria
            {
                PagingInfo = new PagingInfo(RecordsPerPage, 1)
            };
            criteria.AddFilter(LibraryProperty.LibraryType, CriteriaFilterOperator.EqualTo, LibraryType.Images);
            criteria.AddFilter(LibraryProperty.LanguageInvariant, CriteriaFilterOperator.EqualTo, '1');
            criteria.AddFilter(LibraryProperty.LanguageId, CriteriaFilterOperator.GreaterThan, 0);
            criteria.AddFilter(LibraryProperty.Id, CriteriaFilterOperator.In, libraryIds);

            do
            {
                foreach (var content in libraryManager().GetList(criteria))
                {
                    yield return TransferContent(content);
                }

                criteria.PagingInfo.CurrentPage++;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }

        /// <summary>
        /// Covers images directly under the folder only, not its subfolders; ContentService walks
        /// the child folders itself to cover the tree.
        /// </summary>
        public IEnumerable<ContentData> GetLibraryByFolder(FolderId id)
        {
            var criteria = new LibraryCriteria
            {
                PagingInfo = new PagingInfo(RecordsPerPage, 1)
            };
            criteria.AddFilter(LibraryProperty.ParentId, CriteriaFilterOperator.EqualTo, id.Id);
            criteria.AddFilter(LibraryProperty.LibraryType, CriteriaFilterOperator.EqualTo, LibraryType.Images);
            criteria.AddFilter(LibraryProperty.LanguageInvariant, CriteriaFilterOperator.EqualTo, '1');
            criteria.AddFilter(LibraryProperty.LanguageId, CriteriaFilterOperator.GreaterThan, 0);

            do
            {
                foreach (var content in libraryManager().GetList(criteria))
                {
                    yield return TransferContent(content);
                }

                criteria.PagingInfo.CurrentPage++;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }

        /// <summary>
        /// Copies library fields into LibraryContentData. The content id becomes Id, while the
        /// library item's own Id is kept as a string in LibraryId, and FileName serves as both Path
        /// and Quicklink. DateTime.Parse uses the current culture and throws if LastEditDate cannot
        /// be parsed.
        /// </summary>
        private ContentData TransferContent(LibraryData libraryItem)
        {
            var libraryContent = new LibraryContentData();
            libraryContent.Id = libraryItem.ContentId;
            libraryContent.LanguageId = libraryItem.LanguageId;
            libraryContent.Title = libraryItem.Title;
            libraryContent.Teaser = libraryItem.Teaser;
            libraryContent.Html = libraryItem.Html;
            libraryContent.DateCreated = libraryItem.DateCreated;
            libraryContent.DateModified = DateTime.Parse(libraryItem.LastEditDate);
            libraryContent.EditorFirstName = libraryItem.EditorFirstName;
            libraryContent.EditorLastName = libraryItem.EditorLastName;
            libraryContent.FolderName = libraryItem.FolderName;
            libraryContent.Path = libraryItem.FileName;
            libraryContent.Quicklink = libraryItem.FileName;
            libraryContent.FolderId = libraryItem.ParentId;
            libraryContent.IsSearchable = libraryItem.Searchable;
            libraryContent.LibraryId = libraryItem.Id.ToString();
            libraryContent.Type = libraryItem.ContentType;
            libraryContent.SubType = libraryItem.ContentSubType;

            return libraryContent;
        }

        /// <summary>
        /// Unlike Get(ContentId), any positive language is allowed, so every searchable language
        /// version of the id is returned as a list.
        /// </summary>
        public List<ContentData> Get(long contentId)
        {
            var criteria = new ContentCriteria
            {
                ReturnMetadata = true
            };

            criteria.AddFilter(ContentProperty.Id, CriteriaFilterOperator.EqualTo, contentId);
            criteria.AddFilter(ContentProperty.LanguageId, CriteriaFilterOperator.GreaterThan, 0);
            criteria.AddFilter(ContentProperty.IsSearchable, CriteriaFilterOperator.EqualTo, true);
            return constructContentManager().GetList(criteria);
        }
    }
}

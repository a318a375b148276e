/*
 * Reads CMS taxonomy through manager objects created by the injected factories. A new manager is
 * made for each call. GetByContent first collects the category ids assigned to one content item.
 * It then loads those categories in the item's language, one page at a time, RecordsPerPage
 * categories per page. GetChildren returns the direct children of one category in a single list
 * request.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Content;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Organization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find
{
    public class JallavikFrameworkTaxonomyRepository : IJallavikTaxonomyRepository
    {
        private readonly Func<IContentManager> constructContentManager;
        private readonly Func<ITaxonomyManager> constructTaxonomyManager;

        public JallavikFrameworkTaxonomyRepository(
            Func<IContentManager> contentManagerFactory,
            Func<ITaxonomyManager> taxonomyManagerFactory)
        {
            this.constructContentManager = contentManagerFactory;
            this.constructTaxonomyManager = taxonomyManagerFactory;
            this.RecordsPerPage = 20;
        }

        /// <summary>
        /// Returns an empty array when the id is not numeric or no categories are assigned.
        /// </summary>
        public IEnumerable<TaxonomyData> GetByContent(ContentId identifier)
        {
            var categoryIds = GetAssignedCategoryIds(identifier.Id, identifier.Language);
            if (categoryIds.Count() <= 0)
            {
                return new TaxonomyData[0];
            }

            return GetCategories(categoryIds, identifier.Language);
        }

        public IEnumerable<TaxonomyData> GetChildren(TaxonomyId identifier)
        {
            var criteria = new TaxonomyCriteria();
            criteria.AddFilter(TaxonomyProperty.ParentId, CriteriaFilterOperator.EqualTo, identifier.Id);
            // Returns an empty list instead of null when the manager returns null.
            return constructTaxonomyManager().GetList(criteria) ?? new List<TaxonomyData>();
        }

        /// <summary>
        /// Page size for GetCategories. It starts at 20.
        /// </summary>
        public int RecordsPerPage { get; set; }

        private IEnumerable<long> GetAssignedCategoryIds(string id, int language)
        {
            long contentId;
            // An id that is not numeric gives no categories and never reaches the content manager.
            if (long.TryParse(id, out contentId))
            {
                return (constructContentManager().GetAssignedTaxonomyList(contentId, language) ?? new List<TaxonomyData>())
                    .Select(c => c.Id);
            }

            return new List<long>();
        }

        /// <summary>
        /// It is an iterator, so nothing is fetched until the result is enumerated. Pages are
        /// requested from 1 upward and the loop runs while CurrentPage is at most TotalPages. For
        /// example, if TotalPages reads 3 after the requests, pages 1, 2 and 3 are fetched. The
        /// first page is always requested, even if TotalPages stays 0.
        /// </summary>
        private IEnumerable<TaxonomyData> GetCategories(IEnumerable<long> categoryIds, int language)
        {
            var criteria = new TaxonomyCriteria() { PagingInfo = new PagingInfo(this.RecordsPerPage, 1) };
            criteria.AddFilter(TaxonomyProperty.Id, CriteriaFilterOperator.In, categoryIds);
            criteria.AddFilter(TaxonomyProperty.Language, CriteriaFilterOperator.EqualTo, language);

            do
            {
                foreach (var category in constructTaxonomyManager().GetList(criteria) ?? new List<TaxonomyData>())
                {
                    yield return category;
                }
                criteria.PagingInfo.CurrentPage += 1;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }
    }
}

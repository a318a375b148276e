/*
 * Looks up CMS folders through a folder manager created from an injected factory for each query.
 * Get returns one folder or null, and GetChildren lazily lists the direct children of a folder
 * page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Organization;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Find
{
    public class JallavikFrameworkFolderRepository : IJallavikFolderRepository
    {
        private readonly Func<IFolderManager> constructFolderManager;

        public JallavikFrameworkFolderRepository(Func<IFolderManager> folderManagerFactory)
        {
            constructFolderManager = folderManagerFactory;
        }

        public FolderData Get(FolderId id)
        {
            var criteria = new FolderCriteria();
            criteria.AddFilter(FolderProperty.Id, CriteriaFilterOperator.EqualTo, id.Id);
            // Only folders with a negative FolderXmlConfigId and a FolderType of 0 or 1 qualify;
            // otherwise null is returned even when the id exists.
            criteria.AddFilter(FolderProperty.FolderXmlConfigId, CriteriaFilterOperator.LessThan, 0);
            criteria.AddFilter(FolderProperty.FolderType, CriteriaFilterOperator.In, new[] { 0, 1 });
            return constructFolderManager().GetList(criteria).FirstOrDefault();
        }

        public IEnumerable<FolderData> GetChildren(FolderId id)
        {
            var criteria = new FolderCriteria();
            criteria.AddFilter(FolderProperty.ParentId, CriteriaFilterOperator.EqualTo, id.Id);
            // Leaves out the parent itself, so a folder recorded as its own parent is never
            // returned as its own child and the recursive walk in ContentService cannot loop on
            // it.
            criteria.AddFilter(FolderProperty.Id, CriteriaFilterOperator.NotEqualTo, id.Id);

            do
            {
                foreach (var folder in constructFolderManager().GetList(criteria))
                {
                    yield return folder;
                }

                criteria.PagingInfo.CurrentPage += 1;
            } while (criteria.PagingInfo.CurrentPage <= criteria.PagingInfo.TotalPages);
        }
    }
}

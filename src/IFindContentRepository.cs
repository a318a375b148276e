/*
 * Finds search-model content assigned to a taxonomy category; used when a category is deleted.
 */
using Jallavik.Cms.Find.Messages;
using System.Collections.Generic;

namespace Jallavik.Cms.Find
{
    using Jallavik.Cms.Find.Models;
    public interface IFindContentRepository
    {
        IEnumerable<Content> GetByCategory(TaxonomyId identifier);
    }
}

using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using System.Collections.Generic;

namespace Jallavik.Cms.Find
{
    public interface IFindContentRepository
    {
        IEnumerable<Content> GetByCategory(TaxonomyId identifier);
    }
}

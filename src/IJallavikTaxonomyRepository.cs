/*
 * Reads the taxonomy categories assigned to a content item and the child categories of a category.
 */
namespace Jallavik.Cms.Find
{
    using Jallavik.Cms.Find.Messages;
    using System.Collections.Generic;

    public interface IJallavikTaxonomyRepository
    {
        IEnumerable<TaxonomyData> GetByContent(ContentId identifier);

        IEnumerable<TaxonomyData> GetChildren(TaxonomyId category);
    }
}

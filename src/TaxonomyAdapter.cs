/*
 * Expands each CMS taxonomy assignment into one category per level of its path, so an item tagged
 * deep in the tree also lists every ancestor, then merges the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class TaxonomyAdapter
    {
        public IEnumerable<TaxonomyCategory> Adapt(IEnumerable<TaxonomyData> cmsCategories)
        {
            var adaptedCategories = new List<TaxonomyCategory>();
            cmsCategories.ToList().ForEach(t => adaptedCategories.AddRange(Adapt(t)));
            // Distinct uses TaxonomyCategory's own equality, which decides whether ancestors
            // shared by several assignments collapse into one.
            return adaptedCategories.Distinct();
        }

        private IEnumerable<TaxonomyCategory> Adapt(TaxonomyData cmsCategory)
        {
            var outputCategories = new List<TaxonomyCategory>();

            // Path splits on backslash and IdPath splits on slash. For example, "\Clothing\Shoes"
            // with "/5/9" gives \Clothing with id 5 and \Clothing\Shoes with id 9, and their
            // IdPaths are rebuilt with backslashes as \5 and \5\9.
            var names = cmsCategory.Path.Split(new[] {"\\"}, StringSplitOptions.RemoveEmptyEntries);
            var ids = cmsCategory.IdPath.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

            if (names.Count() != ids.Count())
            {
                throw new InvalidOperationException("Cannot adapt TaxonomyData with inconsistent name and ID paths.");
            }

            var namePath = string.Empty;
            var idPath = string.Empty;
            for (var i = 0; i < names.Count(); i++)
            {
                namePath = namePath + @"\" + names[i];
                idPath = idPath + @"\" + ids[i];

                outputCategories.Add(new TaxonomyCategory
                {
                    Path = namePath, 
                    IdPath = idPath, 
                    Id = ids[i], 
                    Name = names[i]
                });
            }

            return outputCategories;
        }
    }
}

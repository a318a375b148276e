/*
 * Pairs one language id with a sequence of long content ids.
 */
using System.Collections.Generic;

namespace Jallavik.Cms.Find.Models
{
    public class TagStrategyCache
    {
        public int LanguageId { get; set; }

        public IEnumerable<long> ContentIds { get; set; }
    }
}

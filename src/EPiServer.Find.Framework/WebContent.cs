/*
 * Plain data holder for the search-facing fields of an item: title, hit URL, text, summary, source
 * name and a metadata dictionary keyed by string.
 */
using System.Collections.Generic;

namespace EPiServer.Find.Framework
{
    public class WebContent
    {
        public string SearchTitle { get; set; }
        public string SearchHitUrl { get; set; }
        public string SearchText { get; set; }
        public string SearchSummary { get; set; }
        public Dictionary<string, IndexValue> SearchMetaData { get; set; }
        public string SearchSourceName { get; set; }
    }
}

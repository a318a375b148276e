// Stand-in for the Jallavik CMS (host program): suggested results and the ObjectFactory's search services.
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Search;

namespace Jallavik.Cms.Search
{
    public interface ISuggestedResults
    {
        List<SuggestedResultSet> GetList(bool includeResults);
    }

    public class SuggestedResult
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
    }

    public class SuggestedResultSet
    {
        public List<string> Phrases { get; set; } = new List<string>();
        public List<SuggestedResult> SuggestedResults { get; set; } = new List<SuggestedResult>();
    }

    public class SuggestedResultData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }

        public override bool Equals(object obj) =>
            obj is SuggestedResultData other && Title == other.Title && Description == other.Description && Url == other.Url;

        public override int GetHashCode() => (Title + "\n" + Description + "\n" + Url).GetHashCode();
    }

    // The CMS's suggested results: each set has phrases and the results shown when a search matches one.
    public class SuggestedResultsManager : ISuggestedResults
    {
        public static readonly List<SuggestedResultSet> Sets = new List<SuggestedResultSet>();

        public List<SuggestedResultSet> GetList(bool includeResults)
        {
            return Sets.Select(s => new SuggestedResultSet
            {
                Phrases = s.Phrases.ToList(),
                SuggestedResults = includeResults ? s.SuggestedResults.ToList() : new List<SuggestedResult>()
            }).ToList();
        }
    }
}

namespace Jallavik.Cms
{
    public static partial class ObjectFactory
    {
        public static ISearchSettings GetSearchSettings() => _container.Get<ISearchSettings>();

        public static ISuggestedResults GetSuggestedResults() => new SuggestedResultsManager();
    }
}

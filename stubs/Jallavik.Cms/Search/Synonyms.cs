// Stand-in for the Jallavik CMS (host program): synonym sets, related queries and search server settings.
using System;
using System.Collections.Generic;

namespace Jallavik.Cms.Search
{
    public interface ISynonyms
    {
        void Initialize();
        List<SynonymSet> GetList(int languageId);
        SynonymSet GetItem(Guid id);
        void Update(SynonymSet data);
        void Update(List<SynonymSet> data);
        SynonymSet Add(SynonymSet data);
        List<SynonymSet> Add(List<SynonymSet> data);
        void Delete(Guid id, int languageId);
        void Sync();
    }

    public class SynonymSet
    {
        public Guid Id { get; set; }
        public int LanguageId { get; set; }
        public List<SynonymSetTerm> Terms { get; set; } = new List<SynonymSetTerm>();
    }

    // Terms are the same term when their text matches, ignoring case and surrounding spaces (as the CMS stores them).
    public class SynonymSetTerm
    {
        public Guid Id { get; set; }
        public string Term { get; set; }

        public override bool Equals(object obj) =>
            obj is SynonymSetTerm other && string.Equals(Term?.Trim(), other.Term?.Trim(), StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => Term?.Trim().ToLowerInvariant().GetHashCode() ?? 0;
    }

    public interface IRelatedQuery
    {
        List<RelatedQuery> GetList(string language, int page, int size, out int total);
        RelatedQuery GetItem(string id);
        void Update(RelatedQuery data);
        void Update(List<RelatedQuery> data);
        RelatedQuery Add(RelatedQuery data);
        List<RelatedQuery> Add(List<RelatedQuery> data);
        void Delete(string id);
    }

    public class RelatedQuery
    {
        public string Id { get; set; }
        public string Query { get; set; }
        public string Suggestion { get; set; }
        public List<string> Tags { get; set; }
        public int LanguageId { get; set; }
    }

    public class SearchServerSettingsData
    {
    }

    public class SearchServerSettingsManager
    {
        public SearchServerSettingsData GetItem() => new SearchServerSettingsData();
    }
}

// Stand-in for the EPiServer Find client library: statistics (query tracking, did-you-mean) and synonyms, kept by the Find service stand-in.
using System.Collections.Generic;
using System.Linq;
using EPiServer.Find.Optimizations;
using EPiServer.Find.Optimizations.Synonyms.Api;
using EPiServer.Find.Statistics.Api;
using Newtonsoft.Json.Linq;

namespace EPiServer.Find.Statistics
{
    public class StatisticsClient
    {
        private readonly Client client;

        internal StatisticsClient(Client client)
        {
            this.client = client;
        }

        public StatisticsHitsResult<DidYouMean> GetDidYouMean(string query)
        {
            var reply = client.Call("GET", "_didyoumean/list?query=" + System.Uri.EscapeDataString(query ?? "") + "&size=1000");
            var hits = (reply["hits"] as JArray ?? new JArray()).OfType<JObject>()
                .Select(h => new DidYouMean { Suggestion = (string)(h["suggestion"] ?? h["Suggestion"]) })
                .Where(d => !string.IsNullOrEmpty(d.Suggestion))
                .ToList();
            return new StatisticsHitsResult<DidYouMean> { Hits = hits };
        }
    }

    public static class StatisticsExtensions
    {
        public static StatisticsClient Statistics(this IClient client) => new StatisticsClient((Client)client);

        public static ISearch<T> StatisticsTrack<T>(this ISearch<T> search)
        {
            return new TypeSearch<T>(TypeSearchExtensions.State(search).With(s => s.Track = true));
        }
    }
}

namespace EPiServer.Find.Statistics.Api
{
    public class DidYouMean
    {
        public string Suggestion { get; set; }
    }

    public class StatisticsHitsResult<T>
    {
        public IEnumerable<T> Hits { get; set; }
    }
}

namespace EPiServer.Find.Optimizations
{
    public class OptimizationsClient
    {
        internal OptimizationsClient(Client client)
        {
            Client = client;
        }

        internal Client Client { get; }
    }

    public static class OptimizationsExtensions
    {
        public static OptimizationsClient Optimizations(this IClient client) => new OptimizationsClient((Client)client);
    }
}

namespace EPiServer.Find.Optimizations.Synonyms
{
    public class SynonymsClient
    {
        private readonly Client client;

        internal SynonymsClient(Client client)
        {
            this.client = client;
        }

        public AddSynonymResult Add(Synonym synonym, Language language)
        {
            var reply = client.Call("POST", "_synonyms", new JObject
            {
                ["phrase"] = synonym.Phrase,
                ["synonym"] = synonym.To,
                ["bidirectional"] = synonym.Bidirectional,
                ["language"] = language?.FieldSuffix
            });
            return new AddSynonymResult { Status = (string)reply["status"], Id = (string)reply["id"] };
        }

        public void Delete(string id)
        {
            client.Call("DELETE", "_synonyms/" + System.Uri.EscapeDataString(id));
        }

        public SynonymListResult List(int size, int from, Language language)
        {
            var reply = client.Call("GET", "_synonyms?size=" + size + "&from=" + from);
            var hits = (reply["hits"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(h => language?.FieldSuffix == null || (string)h["language"] == language.FieldSuffix)
                .Select(h => new Synonym((string)h["phrase"], (string)h["synonym"], (bool?)h["bidirectional"] ?? false) { Id = (string)h["id"] })
                .ToList();
            return new SynonymListResult { Hits = hits };
        }
    }

    public class SynonymListResult
    {
        public IEnumerable<Synonym> Hits { get; set; }
    }

    public static class SynonymsExtensions
    {
        public static SynonymsClient Synonyms(this OptimizationsClient optimizations) => new SynonymsClient(optimizations.Client);
    }
}

namespace EPiServer.Find.Optimizations.Synonyms.Api
{
    public class Synonym
    {
        public Synonym(string phrase, string synonym, bool bidirectional)
        {
            Phrase = phrase;
            To = synonym;
            Bidirectional = bidirectional;
        }

        public string Id { get; internal set; }

        public string Phrase { get; }

        public string To { get; }

        public bool Bidirectional { get; }
    }

    public class AddSynonymResult
    {
        public string Status { get; set; }

        public string Id { get; set; }
    }
}

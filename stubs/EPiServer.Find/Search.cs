// Stand-in for the EPiServer Find client library: searches, run by the client over the documents it reads back from the service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using EPiServer.Find.Api.Querying.Queries;
using Newtonsoft.Json.Linq;
using QFilter = EPiServer.Find.Api.Querying.Filter;

namespace EPiServer.Find
{
    public interface ISearch<TResult>
    {
    }

    public interface ITypeSearch<T> : ISearch<T>
    {
    }

    public interface IQueriedSearch<T, TQuery> : ITypeSearch<T>
    {
    }

    public class HighlightSpec
    {
        public string PreTag { get; set; }

        public string PostTag { get; set; }
    }

    public class Language
    {
        private static readonly Language[] Known =
        {
            new Language("da"), new Language("nl"), new Language("en"), new Language("fi"), new Language("fr"), new Language("de"),
            new Language("it"), new Language("ja"), new Language("no"), new Language("pt"), new Language("es"), new Language("sv"),
            new Language("zh")
        };

        private Language(string fieldSuffix)
        {
            FieldSuffix = fieldSuffix;
        }

        public static Language All { get; } = new Language(null);

        public string FieldSuffix { get; }

        public static IEnumerable<Language> GetAll() => Known;
    }

    public class SearchHit<T>
    {
        internal SearchHit(T document)
        {
            Document = document;
        }

        public T Document { get; }
    }

    public class SearchResults<T> : IEnumerable<T>
    {
        internal SearchResults(List<SearchHit<T>> hits, int totalMatching)
        {
            Hits = hits;
            TotalMatching = totalMatching;
        }

        public IEnumerable<SearchHit<T>> Hits { get; }

        public int TotalMatching { get; }

        public IEnumerator<T> GetEnumerator() => Hits.Select(h => h.Document).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class TypeSearch<T> : IQueriedSearch<T, QueryStringQuery>
    {
        public TypeSearch(SearchState state)
        {
            State = state;
        }

        public SearchState State { get; }
    }

    internal class SearchState
    {
        public Client Client;
        public Type Type;
        public Language Language;
        public QFilter Filter;
        public bool Widened, Synonyms, And, Track;
        public string Query;
        public List<Func<Hit, IEnumerable<string>>> Fields = new List<Func<Hit, IEnumerable<string>>>();
        public List<Tuple<QFilter, double>> Boosts = new List<Tuple<QFilter, double>>();
        public List<Tuple<Func<Hit, object>, bool>> Order = new List<Tuple<Func<Hit, object>, bool>>();
        public List<Tuple<Type, LambdaExpression>> Projections = new List<Tuple<Type, LambdaExpression>>();
        public int Skip, Take = 10;

        public SearchState With(Action<SearchState> change)
        {
            var copy = (SearchState)MemberwiseClone();
            copy.Fields = Fields.ToList();
            copy.Boosts = Boosts.ToList();
            copy.Order = Order.ToList();
            copy.Projections = Projections.ToList();
            change(copy);
            return copy;
        }

        public SearchResults<TResult> Run<TResult>()
        {
            var query = Query == null ? TextQuery.Empty : new TextQuery(Query, And, Synonyms ? Client.SynonymPairs(Language) : null);
            var projections = Projections.Select(p => Tuple.Create(p.Item1, DocExpression.Compile<TResult>(p.Item2, query))).ToList();
            var matched = new List<Hit>();
            foreach (var hit in Client.Documents(Widened ? null : Type))
            {
                if (!Filter.Matches(hit) || (projections.Count > 0 ? !projections.Any(p => hit.Is(p.Item1)) : !(hit.Document is TResult)))
                {
                    continue;
                }

                var fields = Fields.Count == 0
                    ? hit.Json.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).Select(v => (string)v)
                    : Fields.SelectMany(f => f(hit) ?? Enumerable.Empty<string>());
                // Relevance here is 1 plus the number of positive query terms found, plus every
                // matching BoostMatching weight. For example, two found terms and one matching 1.5
                // boost give 4.5. EPiServer Find instead uses the scores the service computes.
                var score = query.Score(fields);
                if (score >= 0)
                {
                    hit.Score = score + Boosts.Where(b => b.Item1.Matches(hit)).Sum(b => b.Item2);
                    matched.Add(hit);
                }
            }

            IOrderedEnumerable<Hit> ordered = null;
            foreach (var order in Order)
            {
                Func<Hit, object> key = h => Key(order.Item1, h);
                ordered = ordered == null
                    ? (order.Item2 ? matched.OrderByDescending(key, Comparer<object>.Default) : matched.OrderBy(key, Comparer<object>.Default))
                    : (order.Item2 ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }

            var page = (ordered ?? matched.OrderByDescending(h => h.Score)).Skip(Skip).Take(Take)
                .Select(h => new SearchHit<TResult>(projections.Count > 0 ? projections.First(p => h.Is(p.Item1)).Item2(h) : (TResult)h.Document))
                .ToList();
            if (Track && !string.IsNullOrWhiteSpace(Query))
            {
                Client.Call("POST", "_stats/query", new JObject { ["query"] = Query.Trim(), ["language"] = Language?.FieldSuffix, ["session"] = Client.Session() });
            }

            return new SearchResults<TResult>(page, matched.Count);
        }

        private static object Key(Func<Hit, object> key, Hit hit)
        {
            try
            {
                return key(hit);
            }
            catch (Exception e) when (e is NoStoredValue || e is NullReferenceException)
            {
                return null;
            }
        }
    }

    // A query-string query: plain words, "quoted phrases", -excluded terms and *wildcards*; OR between terms unless AND is asked.
    internal class TextQuery
    {
        public static readonly TextQuery Empty = new TextQuery("", false, null);
        private const string WordPattern = @"[\p{L}\p{N}_]+";
        private readonly List<Tuple<bool, List<Regex[]>>> clauses = new List<Tuple<bool, List<Regex[]>>>();
        private readonly bool and;

        public TextQuery(string text, bool and, List<Tuple<string, string, bool>> synonyms)
        {
            this.and = and;
            // Only plain words, quoted phrases, a leading minus for exclusion and * or ? wildcards
            // are understood. A leading plus is parsed but treated like an ordinary term, and
            // field prefixes, fuzziness and ^ boosts are not supported, unlike the Lucene query
            // string syntax the service accepts.
            foreach (Match m in Regex.Matches(text ?? "", "([-+]?)(\"[^\"]*\"?|\\S+)"))
            {
                var term = m.Groups[2].Value.Trim('"').Trim();
                if (term == "OR" || term == "AND" || term == "||" || term == "&&")
                {
                    continue;
                }

                var terms = new List<string> { term };
                foreach (var s in synonyms ?? new List<Tuple<string, string, bool>>())
                {
                    if (string.Equals(s.Item1, term, StringComparison.OrdinalIgnoreCase))
                    {
                        terms.Add(s.Item2);
                    }
                    else if (s.Item3 && string.Equals(s.Item2, term, StringComparison.OrdinalIgnoreCase))
                    {
                        terms.Add(s.Item1);
                    }
                }

                var alternatives = terms.Select(Words).Where(w => w.Length > 0).ToList();
                if (alternatives.Count > 0)
                {
                    clauses.Add(Tuple.Create(m.Groups[1].Value == "-", alternatives));
                }
            }
        }

        private static Regex[] Words(string text)
        {
            return Regex.Matches(text ?? "", @"[\p{L}\p{N}_*?]+").Cast<Match>()
                .Select(w => new Regex("^" + Regex.Escape(w.Value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
                .ToArray();
        }

        // -1 when the fields don't match, else 1 + the number of positive terms found.
        public double Score(IEnumerable<string> fields)
        {
            var texts = fields.Where(f => f != null).Select(f => Regex.Matches(f, WordPattern).Cast<Match>().Select(w => w.Value).ToArray()).ToList();
            int positives = 0, found = 0;
            foreach (var clause in clauses)
            {
                var isFound = clause.Item2.Any(phrase => texts.Any(words => Enumerable.Range(0, Math.Max(0, words.Length - phrase.Length + 1))
                    .Any(i => phrase.Select((p, j) => p.IsMatch(words[i + j])).All(x => x))));
                if (clause.Item1)
                {
                    if (isFound)
                    {
                        return -1;
                    }

                    continue;
                }

                positives++;
                found += isFound ? 1 : 0;
                if (!isFound && and)
                {
                    return -1;
                }
            }

            return positives > 0 && found == 0 ? -1 : 1 + found;
        }

        public string Highlight(string text, HighlightSpec spec)
        {
            var patterns = clauses.Where(c => !c.Item1).SelectMany(c => c.Item2.SelectMany(p => p)).ToList();
            return text == null || patterns.Count == 0 ? text
                : Regex.Replace(text, WordPattern, w => patterns.Any(p => p.IsMatch(w.Value)) ? spec?.PreTag + w.Value + spec?.PostTag : w.Value);
        }
    }

    public static class TypeSearchExtensions
    {
        internal static SearchState State<T>(ISearch<T> search) => ((TypeSearch<T>)search).State;

        private static TypeSearch<TResult> With<T, TResult>(ISearch<T> search, Action<SearchState> change) => new TypeSearch<TResult>(State(search).With(change));

        public static IQueriedSearch<T, QueryStringQuery> For<T>(this ITypeSearch<T> search, string queryText)
        {
            return With<T, T>(search, s => s.Query = queryText ?? "");
        }

        /// <summary>
        /// Only Query is read back after queryAction runs, so AllowLeadingWildcard and
        /// AnalyzeWildcard have no effect here and wildcards in any position always match, whereas
        /// in EPiServer Find these settings are sent to the service with the query.
        /// </summary>
        public static IQueriedSearch<T, QueryStringQuery> For<T>(this ITypeSearch<T> search, string queryText, Action<QueryStringQuery> queryAction)
        {
            var query = new QueryStringQuery { Query = queryText };
            queryAction?.Invoke(query);
            return With<T, T>(search, s => s.Query = query.Query ?? "");
        }

        public static IQueriedSearch<T, QueryStringQuery> InFields<T>(this IQueriedSearch<T, QueryStringQuery> search, params Expression<Func<T, string>>[] fieldSelectors)
        {
            var fields = fieldSelectors.Select(f => DocExpression.Compile<string>(f)).ToList();
            return With<T, T>(search, s => s.Fields.AddRange(fields.Select(f => (Func<Hit, IEnumerable<string>>)(h => new[] { f(h) }))));
        }

        public static IQueriedSearch<T, QueryStringQuery> AndInField<T, TItem>(this IQueriedSearch<T, QueryStringQuery> search, Expression<Func<T, IEnumerable<TItem>>> collection, Expression<Func<TItem, string>> field)
        {
            var items = DocExpression.Compile<IEnumerable<TItem>>(collection);
            var value = field.Compile();
            return With<T, T>(search, s => s.Fields.Add(h => (items(h) ?? Enumerable.Empty<TItem>()).Where(i => i != null).Select(value)));
        }

        public static ITypeSearch<T> UsingSynonyms<T>(this IQueriedSearch<T, QueryStringQuery> search) => With<T, T>(search, s => s.Synonyms = true);

        public static ITypeSearch<T> WithAndAsDefaultOperator<T>(this IQueriedSearch<T, QueryStringQuery> search) => With<T, T>(search, s => s.And = true);

        public static ITypeSearch<T> Filter<T>(this ITypeSearch<T> search, Expression<Func<T, QFilter>> filterExpression)
        {
            return search.Filter(QFilter.FromExpression(filterExpression));
        }

        public static ITypeSearch<T> Filter<T>(this ITypeSearch<T> search, QFilter filter) => With<T, T>(search, s => s.Filter = s.Filter & filter);

        public static ITypeSearch<T> OrFilter<T>(this ITypeSearch<T> search, QFilter filter)
        {
            return With<T, T>(search, s =>
            {
                s.Filter = s.Filter | filter;
                s.Widened = true;
            });
        }

        public static ITypeSearch<T> BoostMatching<T>(this ITypeSearch<T> search, Expression<Func<T, QFilter>> filterExpression, double boost)
        {
            var filter = QFilter.FromExpression(filterExpression);
            return With<T, T>(search, s => s.Boosts.Add(Tuple.Create(filter, boost)));
        }

        public static ITypeSearch<T> OrderBy<T, TKey>(this ITypeSearch<T> search, Expression<Func<T, TKey>> key) => Sort(search, key, false, true);

        public static ITypeSearch<T> OrderByDescending<T, TKey>(this ITypeSearch<T> search, Expression<Func<T, TKey>> key) => Sort(search, key, true, true);

        public static ITypeSearch<T> ThenBy<T, TKey>(this ITypeSearch<T> search, Expression<Func<T, TKey>> key) => Sort(search, key, false, false);

        public static ITypeSearch<T> ThenByDescending<T, TKey>(this ITypeSearch<T> search, Expression<Func<T, TKey>> key) => Sort(search, key, true, false);

        private static ITypeSearch<T> Sort<T, TKey>(ITypeSearch<T> search, Expression<Func<T, TKey>> key, bool descending, bool first)
        {
            var compiled = DocExpression.Compile<TKey>(key);
            return With<T, T>(search, s =>
            {
                if (first)
                {
                    s.Order.Clear();
                }

                s.Order.Add(Tuple.Create((Func<Hit, object>)(h => compiled(h)), descending));
            });
        }

        public static ITypeSearch<T> Skip<T>(this ITypeSearch<T> search, int count) => With<T, T>(search, s => s.Skip = count);

        public static ITypeSearch<T> Take<T>(this ITypeSearch<T> search, int count) => With<T, T>(search, s => s.Take = count);

        public static ISearch<TResult> Select<T, TResult>(this ITypeSearch<T> search, Expression<Func<T, TResult>> projection)
        {
            return With<T, TResult>(search, s =>
            {
                s.Projections.Clear();
                s.Projections.Add(Tuple.Create(typeof(T), (LambdaExpression)projection));
            });
        }
    }

    public static class SearchExtensions
    {
        public static ISearch<TResult> IncludeType<TResult, TSource>(this ISearch<TResult> search, Expression<Func<TSource, TResult>> projection)
        {
            return new TypeSearch<TResult>(TypeSearchExtensions.State(search).With(s => s.Projections.Add(Tuple.Create(typeof(TSource), (LambdaExpression)projection))));
        }

        public static SearchResults<T> GetResult<T>(this ISearch<T> search) => TypeSearchExtensions.State(search).Run<T>();

        public static string AsHighlighted(this string text, HighlightSpec spec) => text;
    }
}

/*
 * Runs keyword and advanced searches against an EPiServer Find index and turns the hits into the
 * program's SearchResponseData. Search validates the criteria, then passes one
 * ITypeSearch<Content> through a fixed chain of steps. BuildQuery parses the query text into
 * free-text terms, field filters and suggested-result words, and the language, expression-tree,
 * external-content, order and paging steps each return a narrowed or reordered query. The executed
 * query is projected into ContentMapping, and EpiFindQueryResponseBuilder assembles paging, hits,
 * did-you-mean suggestions and, on request, suggested results. The Find client and the
 * suggested-results source are static and shared by all instances, while settings are loaded
 * lazily per instance.
 */
namespace Jallavik.Cms.Find.Provider
{
    using EPiServer.Find;
    using EPiServer.Find.Api.Querying.Queries;
    using EPiServer.Find.Framework;
    using EPiServer.Find.Statistics;
    using EPiServer.Find.Statistics.Api;
    using Jallavik.Cms.Find.Mapping;
    using Jallavik.Cms.Find.Models;
    using Jallavik.Cms.Instrumentation;
    using Jallavik.Cms.Search;
    using Jallavik.Cms.Search.Validation;
    using Microsoft.Practices.ObjectBuilder2;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using System.Web.Configuration;

    /// <summary>
    /// Provider object to implement search by EpiServer Find.
    /// </summary>
    public class EpiFindSearchProvider : ISearchProvider
    {
        /// <summary>
        /// Backing field for Settings; it stays null until the first read.
        /// </summary>
        private SearchSettingsData settings;
        /// <summary>
        /// ExtractSearchKeywordAndFilterExpression skips any trimmed AND-segment that equals this
        /// text exactly, so that segment adds neither a search term nor a filter.
        /// </summary>
        private const string AdminSearch = "-ebbediscontinued:true";

        /// <summary>
        /// Loads the search settings on first access and returns the cached object for the rest of
        /// this instance's life. Search reads it only when it creates the response builder.
        /// </summary>
        private SearchSettingsData Settings
        {
            get
            {
                if (this.settings == null)
                {
                    ISearchSettings searchSettings = ObjectFactory.GetSearchSettings();
                    this.settings = searchSettings.GetItem();
                }

                return this.settings;
            }
        }

        /// <summary>
        /// Built from configuration in the static constructor and used by every instance for
        /// searching, filter building and did-you-mean statistics.
        /// </summary>
        private static EPiServer.Find.IClient FindClient;

        /// <summary>
        /// Resolved once and handed to every response builder, which uses it when suggested results
        /// are requested.
        /// </summary>
        private static Jallavik.Cms.Search.ISuggestedResults SuggestedResults { get; set; }

        /// <summary>
        /// Runs once, before the type is first used, so both shared dependencies exist before any
        /// Search call.
        /// </summary>
        static EpiFindSearchProvider()
        {
            SuggestedResults = ObjectFactory.GetSuggestedResults();
            FindClient = EPiServer.Find.Client.CreateFromConfig();
        }

        /// <summary>
        /// Each step takes the query returned by the previous one. Paging comes after ordering so
        /// that Skip and Take act on the sorted hits. Filters and sorts act on Content fields
        /// because the projection is applied last.
        /// </summary>
        public SearchResponseData Search(KeywordSearchCriteria criteria)
        {
            // Checks the queryable and sortable property rules before any query is built.
            this.Validate(criteria);
            // suggestedResultKeywords is filled during parsing but only used at the end, when the
            // criteria ask for suggested results.
            var query = BuildQuery(criteria, out List<string> suggestedResultKeywords);
            query = HandleLanguage(query, criteria.Locale.ID);
            query = HandleExpressionTree(query, criteria.ExpressionTree);
            query = HandleExternalContent(query, criteria.IncludeExternalContent);
            query = HandleOrder(query, criteria.OrderBy);
            query = HandlePaging(query, criteria.PagingInfo);

            // Content hits map their own fields into ContentMapping, and WebContent hits use the
            // IncludeType mapping from their SearchHit fields instead. Body and Summary (or
            // SearchText and SearchSummary) are returned highlighted with strong tags.
            // StatisticsTrack records the query in Find statistics, and GetResult executes it.
            var response = query
                .Select(x => new ContentMapping
                             {
                                 ebicontentlanguage = x.Language,
                                 ebddatecreated = x.CreationDate,
                                 ebicontentid = x.Id,
                                 path = x.Quicklink,
                                 ebtquicklink = x.Quicklink,
                                 ebtcmsauthor = x.Editor.FullName,
                                 ebifolderid = x.Folder.Id,
                                 ebtfoldername = x.Folder.Name,
                                 ebtfolderidpath = x.Folder.IdPath,
                                 ebtfoldernamepath = x.Folder.Path,
                                 ebddatemodified = x.ModificationDate,
                                 title = x.Title,
                                 ebfelistprice = x.ListPrice,
                                 ebfesaleprice = x.SalePrice,
                                 ebteimage = x.ThumbnailUrl,
                                 ebteskunumber = x.Sku,
                                 ebicontenttype1 = x.ContentType,
                                 ebicontentsubtype = x.ContentSubType,
                                 ebdexpirydate = x.EndDate,
                                 ebiexpirytype = (int)x.EndDateAction,
                                 ebtdescription = x.Body.AsHighlighted(new HighlightSpec { PreTag = "<strong>", PostTag = "</strong>" }),
                                 hithighlightedsummary = x.Summary.AsHighlighted(new HighlightSpec { PreTag = "<strong>", PostTag = "</strong>" })
                             })
                .IncludeType<ContentMapping, WebContent>(x => new ContentMapping
                                                              {
                                                                  path = x.SearchHitUrl,
                                                                  ebtquicklink = x.SearchHitUrl,
                                                                  title = x.SearchTitle,
                                                                  ebtdescription = x.SearchText.AsHighlighted(new HighlightSpec { PreTag = "<strong>", PostTag = "</strong>" }),
                                                                  hithighlightedsummary = x.SearchSummary.AsHighlighted(new HighlightSpec { PreTag = "<strong>", PostTag = "</strong>" })
                                                              })
                .StatisticsTrack()
                .GetResult();

            var responseBuilder = new EpiFindQueryResponseBuilder(this.Settings, criteria, SuggestedResults);
            // TotalMatching counts matches across all pages, not only the hits on this page, so
            // the builder can work out page counts from it.
            responseBuilder.AddPagingInfo(criteria.PagingInfo, response.TotalMatching);
            responseBuilder.AddRelevantResults(response.Hits.Select(o => o.Document).ToList());
            // The did-you-mean lookup uses the raw query text rather than the parsed keywords.
            this.AddRelatedQuery(responseBuilder, criteria.QueryText);

            if (criteria.IncludeSuggestedResults)
            {
                responseBuilder.AddSuggestedResults(suggestedResultKeywords);
            }

            return responseBuilder.Build();
        }

        /// <summary>
        /// For each order entry, FieldMappingUtility gives a field name and CLR type, and a lambda
        /// such as doc =&gt; (string)doc.Title is built for that type. The first mapped entry
        /// becomes OrderBy or OrderByDescending, and each later one becomes a ThenBy tie-breaker.
        /// </summary>
        private ITypeSearch<Content> HandleOrder(ITypeSearch<Content> query, List<OrderData> orderbys)
        {
            var first = true;
            foreach (var orderby in orderbys)
            {
                // An entry whose property maps to a blank name is skipped and leaves first
                // unchanged, so the next mapped entry becomes the primary sort.
                var nameWithType = FieldMappingUtility.GetFieldNameWithType(orderby.Property.Name);
                if (!string.IsNullOrWhiteSpace(nameWithType.Key))
                {
                    // Builds the body doc.Field converted to the mapped type. The generic lambda
                    // type must match that type, which is why each type needs its own branch.
                    var docExpression = Expression.Parameter(typeof(Content));
                    var invokedExpression = Expression.Convert(Expression.PropertyOrField(docExpression, nameWithType.Key), nameWithType.Value);
                    if (nameWithType.Value == typeof(string))
                    {
                        var sortExp = Expression.Lambda<Func<Content, string>>(invokedExpression, docExpression);
                        if (orderby.Direction == OrderDirection.Ascending)
                        {
                            query = first ? query.OrderBy(sortExp) : query.ThenBy(sortExp);
                        }
                        else
                        {
                            query = first ? query.OrderByDescending(sortExp) : query.ThenByDescending(sortExp);
                        }
                    }
                    else if (nameWithType.Value == typeof(int))
                    {
                        var sortExp = Expression.Lambda<Func<Content, int>>(invokedExpression, docExpression);
                        if (orderby.Direction == OrderDirection.Ascending)
                        {
                            query = first ? query.OrderBy(sortExp) : query.ThenBy(sortExp);
                        }
                        else
                        {
                            query = first ? query.OrderByDescending(sortExp) : query.ThenByDescending(sortExp);
                        }
                    }
                    else if (nameWithType.Value == typeof(bool))
                    {
                        var sortExp = Expression.Lambda<Func<Content, bool>>(invokedExpression, docExpression);
                        if (orderby.Direction == OrderDirection.Ascending)
                        {
                            query = first ? query.OrderBy(sortExp) : query.ThenBy(sortExp);
                        }
                        else
                        {
                            query = first ? query.OrderByDescending(sortExp) : query.ThenByDescending(sortExp);
                        }
                    }
                    else if (nameWithType.Value == typeof(long))
                    {
                        var sortExp = Expression.Lambda<Func<Content, long>>(invokedExpression, docExpression);
                        if (orderby.Direction == OrderDirection.Ascending)
                        {
                            query = first ? query.OrderBy(sortExp) : query.ThenBy(sortExp);
                        }
                        else
                        {
                            query = first ? query.OrderByDescending(sortExp) : query.ThenByDescending(sortExp);
                        }
                    }
                    else
                    {
                        // Every mapped type other than string, int, bool and long ends up here.
                        // Expression.Lambda accepts the converted body only when that type is
                        // DateTime.
                        var sortExp = Expression.Lambda<Func<Content, DateTime>>(invokedExpression, docExpression);
                        if (orderby.Direction == OrderDirection.Ascending)
                        {
                            query = first ? query.OrderBy(sortExp) : query.ThenBy(sortExp);
                        }
                        else
                        {
                            query = first ? query.OrderByDescending(sortExp) : query.ThenByDescending(sortExp);
                        }
                    }

                    // Example: orders [title ascending, unmapped, modified descending] give
                    // OrderBy(title) and then ThenByDescending(modified). The unmapped entry is
                    // skipped.
                    if (first)
                    {
                        first = false;
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// With no paging info, the query returns the first page of 10 results.
        /// </summary>
        private ITypeSearch<Content> HandlePaging(ITypeSearch<Content> query, PagingInfo paging)
        {
            if (paging == null)
            {
                paging = new PagingInfo { CurrentPage = 1, RecordsPerPage = 10 };
            }

            // Pages are 1-based. Example: CurrentPage 3 with RecordsPerPage 10 gives
            // Skip(20).Take(10), which is hits 21 to 30.
            query = query.Skip((paging.CurrentPage - 1) * paging.RecordsPerPage).Take(paging.RecordsPerPage);
            return query;
        }

        /// <summary>
        /// Picks a language-specific search, parses the query text into the three keyword lists,
        /// then adds free-text terms before the field filters.
        /// </summary>
        private ITypeSearch<Content> BuildQuery(KeywordSearchCriteria criteria, out List<string> suggestedResultKeywords)
        {
            Language language = null;
            // A Find language is chosen only when the request carries a content language above
            // zero. It is the first Find language whose FieldSuffix matches the locale's
            // BrowserCode, ignoring case. Otherwise the query is language-neutral.
            if (new Framework.Content.ContentManager().RequestInformation.ContentLanguage > 0)
            {
                LanguageData currentLocale = new SiteAPI().GetLanguageById(criteria.Locale.ID);
                if (currentLocale != null)
                {
                    language = Language.GetAll().FirstOrDefault(o => o.FieldSuffix.Equals(currentLocale.BrowserCode, StringComparison.OrdinalIgnoreCase));
                }
            }

            ITypeSearch<Content> query = language == null ? FindClient.Search<Content>() : FindClient.Search<Content>(language);

            suggestedResultKeywords = new List<string>();
            var filterExpression = new List<string>();
            var searchKeywords = new List<string>();

            // Fills filterExpression, searchKeywords and suggestedResultKeywords in one pass over
            // the query text. Both lists must be filled before ApplySearch and ApplyFilter read
            // them.
            this.ExtractSearchKeywordAndFilterExpression(criteria, filterExpression, searchKeywords, suggestedResultKeywords);
            query = this.ApplySearch(query, searchKeywords, criteria.ImplicitAnd);
            query = ApplyFilter(query, filterExpression);
            return query;
        }

        /// <summary>
        /// Each keyword adds its own Filter, so the filters narrow the results together.
        /// </summary>
        private ITypeSearch<Content> ApplyFilter(ITypeSearch<Content> query, List<string> filterExpression)
        {
            foreach (var filterKeyword in filterExpression)
            {
                if (filterKeyword.Contains(":"))
                {
                    // "field:value" text is turned into a field-specific filter.
                    query = this.AddFilterToQuery(query, filterKeyword);
                }
                else
                {
                    // A plain value must equal, ignoring case, the whole value of at least one
                    // listed field. The | operator joins the field matches into one OR filter.
                    query = query.Filter(x => x.Id.MatchCaseInsensitive(filterKeyword)
                                              | x.Title.MatchCaseInsensitive(filterKeyword)
                                              | x.Summary.MatchCaseInsensitive(filterKeyword)
                                              | x.Editor.FirstName.MatchCaseInsensitive(filterKeyword)
                                              | x.Editor.LastName.MatchCaseInsensitive(filterKeyword)
                                              | x.Editor.FullName.MatchCaseInsensitive(filterKeyword)
                                              | x.Folder.Name.MatchCaseInsensitive(filterKeyword)
                                              | x.Quicklink.MatchCaseInsensitive(filterKeyword)
                                              | x.Sku.MatchCaseInsensitive(filterKeyword)
                                              | x.LibraryId.MatchCaseInsensitive(filterKeyword));
                }
            }

            return query;
        }

        /// <summary>
        /// Uses one of two modes. When no keyword uses quotes, a leading minus or parentheses, the
        /// plain keywords go to a normal free-text query with synonyms. Otherwise every keyword is
        /// rewritten into one raw query string with wildcards.
        /// </summary>
        private ITypeSearch<Content> ApplySearch(ITypeSearch<Content> query, List<string> searchKeywords, bool implicitAnd)
        {
            // Starts as true and is set to false as soon as any keyword uses special query syntax
            var and = true;
            string queryText = "";
            var keywords = new List<string>();
            foreach (var searchKeyword in searchKeywords)
            {
                // Example: "\"red shoe\"" appends the quoted phrase red shoe to queryText.
                if (searchKeyword.StartsWith("\"") && searchKeyword.EndsWith("\""))
                {
                    var exact = searchKeyword.TrimStart("\"".ToCharArray()).TrimEnd("\"".ToCharArray());
                    and = false;
                    queryText = $"{queryText}\"{exact}\"";
                }
                else if (searchKeyword.StartsWith("-"))
                {
                    var excludedKeyword = searchKeyword.TrimStart('-');
                    // Example: "-blue" appends "-*blue* ", which excludes documents with any term
                    // containing blue.
                    queryText = $"{queryText}-*{excludedKeyword}* ";
                    and = false;
                }
                else if (searchKeyword.StartsWith("(") && searchKeyword.EndsWith(")"))
                {
                    // Example: "(a OR b)" becomes "*a* *b* ". The OR tokens are dropped in any
                    // letter case, and each remaining word is wrapped in wildcards.
                    var splited = searchKeyword.TrimStart('(').TrimEnd(')').Split(' ').Where(keyword => !string.IsNullOrWhiteSpace(keyword) && keyword.ToLowerInvariant() != "or").Select(keyword => "*" + keyword + "*").JoinStrings(" ");
                    queryText = queryText + splited + " ";
                    and = false;
                }
                else
                {
                    keywords.Add(searchKeyword);
                }
            }

            // Plain mode searches the listed fields plus Categories and Path. With an empty
            // keyword list, For receives an empty string.
            if (and)
            {
                query = query.For(keywords.JoinStrings(" "))
                             .InFields(x => x.Id
                                            , x => x.Title
                                            , x => x.Body
                                            , x => x.Summary
                                            , x => x.Editor.FirstName
                                            , x => x.Editor.LastName
                                            , x => x.Editor.FullName
                                            , x => x.Folder.Name
                                            , x => x.Quicklink
                                            , x => x.Sku
                                            , x => x.LibraryId
                                            , x => x.SearchHitUrl
                                            , x => x.SearchSummary
                                            , x => x.SearchText
                                            , x => x.SearchTitle)
                             .AndInField(x => x.Categories, x => x.Path)
                             .UsingSynonyms();
                if (implicitAnd)
                {
                    // The cast expects the built search to be a query-string query.
                    // WithAndAsDefaultOperator makes every plain keyword required instead of any
                    // one of them.
                    query = (query as IQueriedSearch<Content, QueryStringQuery>).WithAndAsDefaultOperator();
                }

                return query;
            }

            // In raw mode the remaining plain keywords are joined into one quoted phrase. Example:
            // ["red", "shoe"] appends "\"red shoe\" ", so they must appear together in order.
            if (keywords.Any())
            {
                var newSearch = keywords.JoinStrings(" ");
                queryText = $"{queryText}\"{newSearch}\" ";
            }

            if (!string.IsNullOrWhiteSpace(queryText))
            {
                // For gets an empty string, and its configure callback then sets the raw query
                // text. Leading wildcards are allowed because the *word* forms begin with one.
                // AnalyzeWildcard lets the analyzer process wildcard terms too.
                query = query.For(string.Empty, q =>
                             {
                                 q.Query = queryText;
                                 q.AllowLeadingWildcard = true;
                                 q.AnalyzeWildcard = true;
                             }).InFields(x => x.Id
                                         , x => x.Title
                                         , x => x.Body
                                         , x => x.Summary
                                         , x => x.Editor.FirstName
                                         , x => x.Editor.LastName
                                         , x => x.Editor.FullName
                                         , x => x.Folder.Name
                                         , x => x.Quicklink
                                         , x => x.Sku
                                         , x => x.LibraryId
                                         , x => x.SearchHitUrl
                                         , x => x.SearchSummary
                                         , x => x.SearchText
                                         , x => x.SearchTitle)
                             .AndInField(x => x.Categories, x => x.Path);
            }

            return query;
        }

        #region Parsing QueryText into Lucene FilterExpressions and Lucene Keywords

        /// <summary>
        /// Splits the query text into AND-segments and tokenizes each one. Tokens that IsFilter
        /// accepts become filter expressions. All other tokens go two ways: with special characters
        /// removed they become search keywords, and with special characters kept they feed the
        /// suggested-result words.
        /// </summary>
        private void ExtractSearchKeywordAndFilterExpression(KeywordSearchCriteria criteria, List<string> filterExpressions, List<string> searchKeywords, List<string> suggestedResultKeywords)
        {
            var keywordIncludedSpecialCharacters = new List<string>();
            // The split is on the case-sensitive text AND, not on whole words only. Example: "red
            // shoe AND size:10" gives the segments "red shoe" and "size:10".
            var expressions = criteria.QueryText.Split(new[] { "AND" }, StringSplitOptions.None).Select(s => s.Trim()).ToList();
            foreach (string expression in expressions)
            {
                if (expression == AdminSearch)
                {
                    continue;
                }

                // Each match is a quoted phrase, a parenthesized group or a run of non-space
                // characters. Example: "\"red shoe\" -blue (a OR b) size" gives four tokens.
                var keywordTexts = Regex.Matches(expression, @"[\""].+?[\""]|[(].+?[)]|[^ ]+").Cast<Match>().Select(m => m.Value).ToList();

                foreach (var keywordText in keywordTexts)
                {
                    // A token needs a colon and must pass IsFilter. Otherwise, as with "10:30", it
                    // is treated as a search term.
                    if (keywordText.Contains(":") && this.IsFilter(keywordText))
                    {
                        filterExpressions.Add(keywordText);
                    }
                    else
                    {
                        // search keywords with special characters removed
                        var specialCharacterTexts = Regex.Matches(Utility.RemoveSpecialCharacterFromString(keywordText), @"[\""].+?[\""]|[(].+?[)]|[^ ]+").Cast<Match>().Select(m => m.Value).ToList();
                        searchKeywords.AddRange(specialCharacterTexts);

                        // keywords with special characters kept
                        var tempwords = Regex.Matches(keywordText, @"[\""].+?[\""]|[(].+?[)]|[^ ]+").Cast<Match>().Select(m => m.Value).ToList();
                        keywordIncludedSpecialCharacters.AddRange(tempwords);
                    }
                }
            }

            // Suggested words come from the tokens with special characters kept, so quoted and
            // grouped forms can still be recognised and split.
            suggestedResultKeywords.AddRange(this.ExtractSuggestedResultKeywords(keywordIncludedSpecialCharacters));
        }

        /// <summary>
        /// Example: ["\"red shoe\"", "-blue", "(a OR b)", "size"] gives ["red", "shoe", "a", "b",
        /// "size"]. Excluded words are dropped, and OR is removed from groups.
        /// </summary>
        private List<string> ExtractSuggestedResultKeywords(List<string> keywordIncludedSpecialCharacters)
        {
            List<string> suggestedResultKeywords = new List<string>();
            foreach (var keyword in keywordIncludedSpecialCharacters)
            {
                if (keyword.StartsWith("\"") && keyword.EndsWith("\""))
                {
                    suggestedResultKeywords.AddRange(keyword.TrimStart("\"".ToCharArray()).TrimEnd("\"".ToCharArray()).Split(' ').ToList());
                }
                else if (!keyword.StartsWith("-"))
                {
                    if (keyword.StartsWith("(") && keyword.EndsWith(")"))
                    {
                        suggestedResultKeywords.AddRange(keyword.TrimStart('(').TrimEnd(')').Split(' ').Where(p => !string.IsNullOrWhiteSpace(p) && p.ToLowerInvariant() != "or").ToList());
                    }
                    else
                    {
                        suggestedResultKeywords.Add(keyword);
                    }
                }
            }

            return suggestedResultKeywords;
        }

        /// <summary>
        /// Accepts only text with exactly one colon and non-blank text on both sides. Example:
        /// "a:b:c" and ":x" are rejected.
        /// </summary>
        private bool IsFilter(string keywordText)
        {
            var keywords = keywordText.Split(':').ToList();
            if (keywords.Count != 2)
            {
                return false;
            }

            var field = keywords.First();
            var val = keywords.Last();
            if (string.IsNullOrWhiteSpace(field) || string.IsNullOrWhiteSpace(val))
            {
                return false;
            }

            // a list field's sub-field (Name, Text) maps to itself and is no field of the content
            var key = FieldMappingUtility.GetFieldNameWithType(field).Key;
            // The field must map to a non-blank name that differs from the field text itself.
            return !string.IsNullOrWhiteSpace(key) && key != field;
        }

        /// <summary>
        /// Text without exactly one colon is left out and the query is returned unchanged. Quotes
        /// are removed from the value before it is used.
        /// </summary>
        private ITypeSearch<Content> AddFilterToQuery(ITypeSearch<Content> query, string keywordText)
        {
            var keywords = keywordText.Split(':').ToList();
            if (keywords.Count == 2)
            {
                var name = keywords.First();
                string value;
                switch (name)
                {
                    case "ebtfolderidpath":
                        value = keywords.Last();
                        value = value.Replace("\"", string.Empty);
                        // A case-insensitive prefix match on the folder's id path, so any path
                        // that starts with the value matches.
                        query = query.Filter(o => o.Folder.IdPath.PrefixCaseInsensitive(value));
                        break;
                    default:
                        value = keywords.Last().Replace("\"", string.Empty);
                        var property = Jallavik.Cms.Search.Expressions.PropertyExpression.CreateStringProperty(name);
                        var type = FieldMappingUtility.GetFieldNameWithType(name).Value;
                        // String and List<object> fields get a Contains match, and all other types
                        // get an equality match. Both go through HandleExpressionTree, so they are
                        // translated the same way as the criteria's own expression tree.
                        query = this.HandleExpressionTree(query, type == typeof(string) || type == typeof(List<object>) ? property.Contains(value)
                            : new Jallavik.Cms.Search.Expressions.EqualsExpression(property, new Jallavik.Cms.Search.Expressions.StringValueExpression(value)));
                        break;
                }
            }

            return query;
        }
        #endregion

        /// <summary>
        /// Uses the same request-language check as BuildQuery. BuildQuery chose the Find language,
        /// and this step limits documents to the locale id.
        /// </summary>
        private ITypeSearch<Content> HandleLanguage(ITypeSearch<Content> query, int languageId)
        {
            if (new Framework.Content.ContentManager().RequestInformation.ContentLanguage > 0)
            {
                query = query.Filter(x => x.Language.Match(languageId));
            }

            return query;
        }

        /// <summary>
        /// When external content is requested, an OR filter also admits WebContent documents that
        /// have a SearchSourceName, alongside the filters already applied.
        /// </summary>
        private ITypeSearch<Content> HandleExternalContent(ITypeSearch<Content> query, bool includeExternalContent)
        {
            if (includeExternalContent)
            {
                var builder = FindClient.BuildFilter<WebContent>();

                FilterBuilder<WebContent> externalFilter;
                externalFilter = builder.And(x => Filters.Exists(x.SearchSourceName));
                query = query.OrFilter(externalFilter);
            }

            return query;
        }

        /// <summary>
        /// The visitor turns the tree into one Find filter and a map of boosts. The filter narrows
        /// the results, and each boost entry raises the score of matching hits by its weight. A
        /// null tree leaves the query as it is.
        /// </summary>
        private ITypeSearch<Content> HandleExpressionTree(ITypeSearch<Content> query, Jallavik.Cms.Search.Expressions.Expression expressionTree)
        {
            if (expressionTree == null)
            {
                return query;
            }

            var expressionVisitor = new EpiFindExpressionVisitor();
            expressionVisitor.Visit(expressionTree);

            if (expressionVisitor.Filter != null)
            {
                query = query.Filter(expressionVisitor.Filter);
            }

            if (expressionVisitor.Boosts != null && expressionVisitor.Boosts.Any())
            {
                foreach (var boost in expressionVisitor.Boosts.Keys)
                {
                    query = query.BoostMatching(boost, expressionVisitor.Boosts[boost]);
                }
            }

            return query;
        }

        /// <summary>
        /// Blank query text skips the statistics call. Otherwise Find's did-you-mean statistics are
        /// added as related queries, but only when there are suggestions.
        /// </summary>
        private void AddRelatedQuery(EpiFindQueryResponseBuilder responseBuilder, string queryText)
        {
            if (string.IsNullOrWhiteSpace(queryText))
            {
                return;
            }

            StatisticsHitsResult<DidYouMean> result = FindClient.Statistics().GetDidYouMean(queryText);

            if (result.Hits.Any())
            {
                responseBuilder.AddRelatedQueries(result.Hits.Select(o => o.Suggestion).ToList());
            }
        }

        /// <summary>
        /// Copies the listed criteria into a KeywordSearchCriteria and runs the keyword search, so
        /// both entry points share one pipeline.
        /// </summary>
        public SearchResponseData Search(AdvancedSearchCriteria criteria)
        {
            return this.Search(new KeywordSearchCriteria
                               {
                                    EnableStemming = criteria.EnableStemming,
                                    ExpressionTree = criteria.ExpressionTree,
                                    IncludeSuggestedResults = criteria.IncludeSuggestedResults,
                                    Locale = criteria.Locale,
                                    OrderBy = criteria.OrderBy,
                                    PagingInfo = criteria.PagingInfo,
                                    Permission = criteria.Permission,
                                    Refinement = criteria.Refinement,
                                    ReturnProperties = criteria.ReturnProperties,
                                    Scope = criteria.Scope,
                                    Similarity = criteria.Similarity,
                                    IncludeExternalContent = criteria.IncludeExternalContent
                               });
        }

        /// <summary>
        /// Registers the queryable-property and sortable-property rules for these criteria and runs
        /// them.
        /// </summary>
        private void Validate(SearchCriteria criteria)
        {
            CriteriaValidator validator = new CriteriaValidator();
            validator.AddRule(new QueryablePropertyValidationRule(criteria));
            validator.AddRule(new SortablePropertyValidationRule(criteria));
            validator.Validate();
        }

        /// <summary>
        /// Gets a SearchException from a FaultException and logs its message as information.
        /// </summary>
        /// <param name="faultException">FaultException that was returned by the search server</param>
        protected virtual SearchException HandleFaultException(FaultException<ExceptionDetail> faultException)
        {
            SearchException exception = null;

            // A null fault code or code name becomes an empty string and falls to the default
            // case. The connection, init, endpoint and unknown codes also fall through to a plain
            // SearchException.
            switch (faultException.Code?.Name ?? string.Empty)
            {
                case "ERROR_BAD_PROPERTY":
                    exception = new InvalidPropertyException(faultException);
                    break;
                case "ERROR_BAD_QUERY":
                    exception = new MalformedExpressionException("The search expression is malformed or references a property that does not exist.", faultException);
                    break;
                case "ERROR_BAD_SCOPE":
                    exception = new InvalidScopeException(faultException);
                    break;
                case "ERROR_NO_QUERY":
                    exception = new EmptyQueryException(faultException);
                    break;
                case "ERROR_ALL_NOISE":
                    exception = new AllNoiseException(faultException);
                    break;
                case "ERROR_NO_AUTHORIZATION":
                    exception = new SearchAuthorizationException(faultException);
                    break;
                case "ERROR_NO_RESULTS_FOUND":
                    exception = new NoResultsException(faultException);
                    break;
                case "ERROR_NO_PROPERTIES":
                    exception = new EmptyReturnPropertiesException(faultException);
                    break;
                case "ERROR_NO_ENDPOINT":
                case "ERROR_SERVICE_INIT_FAILED":
                case "ERROR_BAD_CONNECTION":
                case "ERROR_UNKNOWN":
                default:
                    exception = new SearchException(faultException);
                    break;
            }

            if (exception != null)
            {
                // The mapped exception's message is logged at information level. The exception is
                // returned, not thrown, so the caller decides whether to throw it.
                Log.WriteInfo(exception.Message);
            }

            return exception;
        }
    }
}

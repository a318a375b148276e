/*
 * Indexes a fixed set of contents once and checks what EpiFindSearchProvider returns for keyword
 * and advanced criteria. The tests cover query-text parsing, the language filter, external
 * content, ordering, paging, highlighting, suggested results and related queries, each expression
 * operator, boosting, and the errors for unsupported input. Keyword searches go through Search,
 * and advanced ones through Advanced, which ANDs each tree with the three seeded folders. Results
 * are compared as comma-joined keys, either in returned order through Ids or sorted through
 * Sorted. The last test reads typed values from a result row with EpiFindSearchResultBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Find;
using EPiServer.Find.Framework;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Provider;
using Jallavik.Cms.Find.Strategies;
using Jallavik.Cms.Search;
using Jallavik.Cms.Search.Exceptions;
using Jallavik.Cms.Search.Expressions;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    [Collection("Find")]
    public class SearchTests
    {
        /// <summary>
        /// xUnit constructs the class for every test, so the static flag, checked under the lock,
        /// keeps the seed data from being indexed a second time.
        /// </summary>
        private static readonly object Sync = new object();
        private static bool indexed;

        public SearchTests(FindFixture find)
        {
            lock (Sync)
            {
                if (!indexed)
                {
                    Index(find);
                    indexed = true;
                }
            }
        }

        // 410..414 in folders 401 (/401/), 402 (/401/402/, private) and 403; 413 is 410 in Swedish.
        private static void Index(FindFixture find)
        {
            // Folder 402 is private, so 411 counts as private in the index even though its own
            // flag is off, as the boolean operator cases show.
            CmsStore.Folders.Add(new FolderData { Id = 401, ParentId = 0, Name = "Zoo" });
            CmsStore.Folders.Add(new FolderData { Id = 402, ParentId = 401, Name = "Den", PrivateContent = true });
            CmsStore.Folders.Add(new FolderData { Id = 403, ParentId = 0, Name = "Yard" });
            // Category Marsupial goes only to 411 and tag cute only to 412, both in language 1033.
            CmsStore.Taxonomies.Add(new TaxonomyData { Id = 420, ParentId = 0, Name = "Marsupial", LanguageId = 1033 });
            CmsStore.TaxonomyAssignments.Add(new TaxonomyAssignmentData { TaxonomyId = 420, ContentId = 411, LanguageId = 1033 });
            CmsStore.Tags.Add(new TagData { Id = 430, Text = "cute", LanguageId = 1033 });
            CmsStore.TagAssignments.Add(new TagAssignmentData { TagId = 430, ObjectId = 412, ObjectType = Common.EkEnumeration.CMSObjectTypes.Content, LanguageId = 1033 });
            // Arguments run id, language, folder, title, content type, modified date, private flag
            // and teaser; 411's empty teaser is indexed as a missing summary.
            var contents = new[]
            {
                Add(410, 1033, 401, "Quokka harvest", 1, new DateTime(2020, 1, 1), false, "A quokka smiles"),
                Add(411, 1033, 402, "Wombat quokka split", 2, new DateTime(2021, 1, 1), false, ""),
                Add(412, 1033, 401, "Numbat pie", 2, new DateTime(2019, 1, 1), true, "Numbat"),
                Add(413, 1053, 401, "Quokka harvest", 1, new DateTime(2020, 1, 1), false, "Quokka"),
                Add(414, 1033, 403, "Wombat only", 1, new DateTime(2018, 1, 1), false, "Wombat"),
            };
            var strategy = new FindContentStrategy();
            foreach (var content in contents)
            {
                strategy.OnAfterPublishContent(content, new CmsEventArgs { RequestInformation = new EkRequestInformation { ContentLanguage = content.LanguageId } });
            }

            // Document ids join content id and language id, e.g. 413_1053.
            contents.ToList().ForEach(c => find.WaitForDocument(c.Id + "_" + c.LanguageId));
            // An external page written straight to Find with no content id, so Key falls back to
            // its title, "Quokka island".
            find.Client.Index(new WebContent { SearchTitle = "Quokka island", SearchText = "Quokka island trips", SearchSummary = "quokka", SearchHitUrl = "http://isle/", SearchSourceName = "isle" }, c => c.Id = "web_405");
        }

        private static ContentData Add(long id, int language, long folder, string title, int type, DateTime modified, bool isPrivate, string teaser)
        {
            var content = FindFixture.AddContent(id, language, folder, title);
            content.Type = type;
            content.DateModified = modified;
            content.IsPrivate = isPrivate;
            content.Teaser = teaser;
            return content;
        }

        private static readonly PropertyExpression IdProperty = PropertyExpression.CreateStringProperty("ebicontentid");

        /// <summary>
        /// change lets a test adjust the criteria after the default return properties are set and
        /// before the search runs.
        /// </summary>
        private static SearchResponseData Search(string text, Action<KeywordSearchCriteria> change = null)
        {
            var criteria = new KeywordSearchCriteria { QueryText = text, ReturnProperties = { IdProperty, SearchContentProperty.Title, SearchContentProperty.HighlightedSummary, PropertyExpression.CreateDateProperty("ebddatemodified") } };
            change?.Invoke(criteria);
            return new EpiFindSearchProvider().Search(criteria);
        }

        /// <summary>
        /// Ids keeps the returned order, for the ranking and ordering tests; Sorted suits tests
        /// that only care which hits come back.
        /// </summary>
        private static string Ids(SearchResponseData response) => string.Join(",", response.Results.Select(Key));

        private static string Sorted(SearchResponseData response) => string.Join(",", response.Results.Select(Key).OrderBy(x => x));

        /// <summary>
        /// Rows without a content id, such as the external page, are keyed by title instead.
        /// </summary>
        private static object Key(SearchResultData row) => string.IsNullOrEmpty((string)row["ebicontentid"]) ? row["title"] : row["ebicontentid"];

        private static Expression InFolder(long id) => new EqualsExpression(PropertyExpression.CreateIntegerProperty("ebifolderid"), new IntegerValueExpression(id));

        /// <summary>
        /// Confines advanced searches to the three folders seeded here, which keeps content indexed
        /// by the other classes in the collection out of the results.
        /// </summary>
        private static readonly Expression Mine = InFolder(401) | InFolder(402) | InFolder(403);

        private static SearchResponseData Advanced(Expression tree, Action<AdvancedSearchCriteria> change = null)
        {
            // A null tree searches the folders alone; otherwise the tree must hold as well.
            var criteria = new AdvancedSearchCriteria { ExpressionTree = tree == null ? Mine : new AndExpression(Mine, tree), ReturnProperties = { IdProperty } };
            change?.Invoke(criteria);
            return new EpiFindSearchProvider().Search(criteria);
        }

        [Fact]
        public void KeywordSearchReturnsTheIndexedHitsWithTheirProperties()
        {
            var response = Search("quokka");

            // 413 is excluded by the language in effect, 1033, and 412 and 414 don't contain
            // quokka.
            Assert.Equal("410,411", Sorted(response));
            Assert.Equal(2, response.PagingInfo.TotalRecords);
            var hit = response.Results.Single(r => (string)r["ebicontentid"] == "410");
            Assert.Equal("Quokka harvest", hit["title"]);
            Assert.Equal(new DateTime(2020, 1, 1), hit["ebddatemodified"]);
        }

        /// <summary>
        /// With implicit AND off, words are OR'd: "quokka wombat" gives 410, 411 and 414, while
        /// only 411 holds both. A field term such as title:wombat or ebicontenttype1:1 still
        /// narrows the words' hits instead of being OR'd in, so "quokka title:wombat" returns 411
        /// alone.
        /// </summary>
        [Theory]
        [InlineData("quokka wombat", false, "410,411,414")]
        [InlineData("quokka wombat", true, "411")]
        [InlineData("\"quokka harvest\"", false, "410")]
        [InlineData("quokka -wombat", false, "410")]
        [InlineData("(numbat OR wombat)", false, "411,412,414")]
        [InlineData("quokka ebtfolderidpath:\"/401/402/\"", false, "411")]
        [InlineData("quokka AND -ebbediscontinued:true", false, "410,411")]
        [InlineData("quokka title:wombat", false, "411")]
        [InlineData("quokka ebicontenttype1:1", false, "410")]
        public void QueryTextIsParsedIntoWordsPhrasesExclusionsGroupsAndFilters(string text, bool implicitAnd, string expected)
        {
            Assert.Equal(expected, Sorted(Search(text, c => c.ImplicitAnd = implicitAnd)));
        }

        [Fact]
        public void LanguageFilterFollowsTheRequestsContentLanguageAndExternalContentIsAdded()
        {
            try
            {
                // ContentLanguage 1053 yields only the Swedish copy, 413, while 0 drops the
                // language filter so both languages match.
                CmsStore.ContentLanguage = 1053;
                Assert.Equal("413", Sorted(Search("quokka")));
                CmsStore.ContentLanguage = 0;
                Assert.Equal("410,411,413", Sorted(Search("quokka")));
            }
            finally
            {
                // Restores 1033, the language the other tests search in.
                CmsStore.ContentLanguage = 1033;
            }

            // IncludeExternalContent adds the external page both to the hits and to TotalRecords.
            var response = Search("quokka", c => c.IncludeExternalContent = true);
            Assert.Equal("410,411,Quokka island", Sorted(response));
            Assert.Equal(3, response.PagingInfo.TotalRecords);
        }

        /// <summary>
        /// Every sort field is passed as a string property, and the provider orders by the indexed
        /// field's own type. For example, type ascending then modified date ascending gives 414 and
        /// 410 (type 1, older first) before 412 and 411 (type 2).
        /// </summary>
        [Theory]
        [InlineData("title", OrderDirection.Ascending, null, "412,410,414,411")]
        [InlineData("title", OrderDirection.Descending, null, "411,414,410,412")]
        [InlineData("ebicontenttype1", OrderDirection.Ascending, "ebddatemodified", "414,410,412,411")]
        [InlineData("ebicontenttype1", OrderDirection.Descending, "ebddatemodified", "411,412,410,414")]
        [InlineData("ebicontentid", OrderDirection.Descending, "title", "414,412,411,410")]
        [InlineData("ebbprivate", OrderDirection.Descending, "ebicontentid", "412,414,411,410")]
        [InlineData("ebddatemodified", OrderDirection.Ascending, null, "414,412,410,411")]
        public void OrderByAndThenByUseTheFieldsType(string first, OrderDirection direction, string then, string expected)
        {
            // The same direction applies to the primary and the secondary order.
            var response = Advanced(null, c =>
            {
                c.OrderBy.Add(new OrderData { Property = PropertyExpression.CreateStringProperty(first), Direction = direction });
                if (then != null)
                {
                    c.OrderBy.Add(new OrderData { Property = PropertyExpression.CreateStringProperty(then), Direction = direction });
                }
            });

            Assert.Equal(expected, Ids(response));
        }

        [Fact]
        public void PagingTakesOnePageAndCountsAll()
        {
            // Pages start at 1. In title order (Numbat pie, Quokka harvest, Wombat only, Wombat
            // quokka split), page 2 at three records per page holds only the fourth, 411, while
            // TotalRecords still counts all four.
            var response = Advanced(null, c =>
            {
                c.OrderBy.Add(new OrderData { Property = SearchContentProperty.Title });
                c.PagingInfo = new PagingInfo { CurrentPage = 2, RecordsPerPage = 3 };
            });

            Assert.Equal("411", Ids(response));
            Assert.Equal(4, response.PagingInfo.TotalRecords);
        }

        [Fact]
        public void MatchedWordsAreHighlightedInTheSummary()
        {
            var response = Search("quokka");

            // Only 410's teaser contains the word, which comes back wrapped in strong tags.
            Assert.Equal("A <strong>quokka</strong> smiles", response.Results.Single(r => (string)r["ebicontentid"] == "410")["hithighlightedsummary"]);
        }

        [Fact]
        public void SuggestedResultsAndRelatedQueriesComeWithTheResponse()
        {
            // SuggestedResultsManager.Sets is static, so the finally block takes the set out again
            // for the other tests.
            var set = new SuggestedResultSet { Phrases = { "quokka harvest" }, SuggestedResults = { new SuggestedResult { Title = "Harvest guide", Url = "/guide" } } };
            SuggestedResultsManager.Sets.Add(set);
            new EpiFindRelatedQuery().Add(new RelatedQuery { Query = "quokka harvest", Suggestion = "quokka harvests" });
            try
            {
                var response = Search("quokka harvest", c => c.IncludeSuggestedResults = true);
                Assert.Equal("Harvest guide", response.SuggestedResults.Single().Title);
                Assert.Equal(new[] { "quokka harvests" }, response.RelatedQueries);
                // A query that isn't the set's phrase gets no suggested results.
                Assert.Empty(Search("quokka", c => c.IncludeSuggestedResults = true).SuggestedResults);
            }
            finally
            {
                SuggestedResultsManager.Sets.Remove(set);
            }
        }

        [Fact]
        public void AdvancedSearchFiltersOnTheExpressionTree()
        {
            var response = Advanced(new KeywordExpression("quokka"));

            Assert.Equal("410,411", Sorted(response));
            Assert.Equal(2, response.PagingInfo.TotalRecords);
        }

        /// <summary>
        /// Each case pairs a tree with the sorted ids it must return among 410, 411, 412 and 414.
        /// For example, LessThan on the modified date keeps 412 and 414, and LessThanOrEquals adds
        /// 410, whose date equals the bound.
        /// </summary>
        public static IEnumerable<object[]> Operators()
        {
            var title = SearchContentProperty.Title;
            var type = PropertyExpression.CreateIntegerProperty("ebicontenttype1");
            var modified = PropertyExpression.CreateDateProperty("ebddatemodified");
            var summary = SearchContentProperty.HighlightedSummary;
            var isPrivate = PropertyExpression.CreateBooleanProperty("ebbprivate");
            var twenty = new DateValueExpression(new DateTime(2020, 1, 1));
            // A repeated word in KeywordMode.All changes nothing, and naming a property limits the
            // keywords to it, so "only" matches the title of 414.
            return new List<object[]>
            {
                new object[] { new EqualsExpression(title, new StringValueExpression("numbat pie")), "412" },
                new object[] { new NotEqualsExpression(type, new IntegerValueExpression(1)), "411,412" },
                new object[] { title.Contains("wombat"), "411,414" },
                new object[] { new ContainsExpression(new StringMultiValuePropertyExpression("ebttaxonomycategory"), new StringValueExpression("Marsupial")), "411" },
                new object[] { new ContainsExpression(new StringMultiValuePropertyExpression("ebttags"), new StringValueExpression("cute")), "412" },
                new object[] { new LessThanExpression(modified, twenty), "412,414" },
                new object[] { new LessThanOrEqualsExpression(modified, twenty), "410,412,414" },
                new object[] { new GreaterThanExpression(modified, twenty), "411" },
                new object[] { new GreaterThanOrEqualsExpression(modified, twenty), "410,411" },
                new object[] { new NotExpression(title.Contains("wombat")) & (title.Contains("numbat") | title.Contains("quokka")), "410,412" },
                new object[] { new IsNullExpression(summary), "411" },
                new object[] { new IsNotNullExpression(summary), "410,412,414" },
                new object[] { new EqualsExpression(isPrivate, new BooleanValueExpression(true)), "411,412" },
                new object[] { new EqualsExpression(isPrivate, new BooleanValueExpression(false)), "410,414" },
                new object[] { new NotEqualsExpression(isPrivate, new BooleanValueExpression(true)), "410,414" },
                new object[] { new KeywordExpression("wombat split", KeywordMode.All), "411" },
                new object[] { new KeywordExpression("wombat quokka wombat", KeywordMode.All), "411" },
                new object[] { new KeywordExpression("wombat numbat", KeywordMode.Any), "411,412,414" },
                new object[] { new KeywordExpression("only", KeywordMode.Any, title), "414" },
            };
        }

        [Theory]
        [MemberData(nameof(Operators))]
        public void EachOperatorBecomesAFindFilter(Expression tree, string expected)
        {
            Assert.Equal(expected, Sorted(Advanced(tree)));
        }

        [Fact]
        public void BoostOrdersTheBoostedHitsFirst()
        {
            var title = SearchContentProperty.Title;
            // The tree is the OR of both conditions; boosting the numbat clause by 5 puts 412
            // first among 411, 412 and 414.
            var response = Advanced(new BoostExpression(title.Contains("numbat"), 5) | title.Contains("wombat"));

            Assert.Equal("412", Ids(response).Split(',')[0]);
            Assert.Equal("411,412,414", Sorted(response));
        }

        [Fact]
        public void ScopeAndUnmappedPropertiesThrow()
        {
            // A scope expression and a property with no mapped index field both raise
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Advanced(new ScopeExpression()));
            Assert.Throws<ArgumentException>(() => Advanced(new EqualsExpression(PropertyExpression.CreateStringProperty("nosuchfield"), new StringValueExpression("x"))));
        }

        [Fact]
        public void SearchSettingsAreThePluginsAndResultValuesAreReadByType()
        {
            // The settings object the search layer hands out is the Find plugin's own type.
            Assert.IsType<EpiFindSearchSettings>(ObjectFactory.GetSearchSettings());
            // One field for each supported type, single and list: string, long, double, DateTime
            // and bool.
            var row = new SearchResultData(new Dictionary<string, object>
            {
                ["s"] = "text", ["ss"] = new List<string> { "a", "b" }, ["i"] = 7L, ["ii"] = new List<long> { 1, 2 }, ["d"] = 1.5, ["dd"] = new List<double> { 2.5 },
                ["t"] = new DateTime(2020, 1, 1), ["tt"] = new List<DateTime> { new DateTime(2021, 1, 1) }, ["b"] = true, ["bb"] = new List<bool> { false },
            });
            var builder = (EpiFindSearchResultBuilder)new EpiFindSearchResultBuilder().Load(row);

            Assert.Equal("text", builder.GetValue("s"));
            Assert.Equal(new[] { "a", "b" }, builder.GetValue("ss"));
            Assert.Equal(7L, builder.GetValue("i"));
            Assert.Equal(new[] { 1L, 2L }, builder.GetValue("ii"));
            Assert.Equal(1.5, builder.GetValue("d"));
            Assert.Equal(new[] { 2.5 }, builder.GetValue("dd"));
            Assert.Equal(new DateTime(2020, 1, 1), builder.GetValue("t"));
            Assert.Equal(new[] { new DateTime(2021, 1, 1) }, builder.GetValue("tt"));
            Assert.Equal(true, builder.GetValue("b"));
            Assert.Equal(new[] { false }, builder.GetValue("bb"));
            // An unknown name gives null, but asking for a multi-value property on a single-value
            // field throws.
            Assert.Null(builder.GetValue("missing"));
            Assert.Throws<InvalidResultFieldException>(() => builder.GetValue(new StringMultiValuePropertyExpression("s")));
            Assert.Throws<InvalidResultFieldException>(() => builder.GetValue(new IntegerMultiValuePropertyExpression("i")));
        }
    }
}

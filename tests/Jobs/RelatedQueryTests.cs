/*
 * Exercises EpiFindRelatedQuery, which stores query-to-suggestion pairs in Find. It covers adding,
 * reading, updating and deleting pairs, the duplicate rules, a query containing an ampersand, and
 * language-filtered paging. One test also checks that EpiFindSearchProvider returns a stored
 * suggestion with a keyword search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Jallavik.Cms.Find.Provider;
using Jallavik.Cms.Search;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    [Collection("Find")]
    public class RelatedQueryTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own
        /// EpiFindRelatedQuery while the stored pairs live on in the shared index.
        /// </summary>
        private readonly EpiFindRelatedQuery related = new EpiFindRelatedQuery();

        public RelatedQueryTests(FindFixture find)
        {
        }

        private static RelatedQuery Query(string query, string suggestion)
        {
            return new RelatedQuery { Query = query, Suggestion = suggestion, LanguageId = 1033 };
        }

        [Fact]
        public void AddGetUpdateDeleteAndSearchShowsTheSuggestion()
        {
            var item = related.Add(Query("zither", "autoharp"));

            // Added items are tagged with both the culture name and the numeric id of their
            // language.
            Assert.Equal(new[] { "language:en-US", "languageId:1033" }, item.Tags);
            Assert.Equal("autoharp", related.GetItem(item.Id).Suggestion);
            Assert.Equal(1033, related.GetItem(item.Id).LanguageId);
            var response = new EpiFindSearchProvider().Search(new KeywordSearchCriteria { QueryText = "zither" });
            Assert.Equal(new[] { "autoharp" }, response.RelatedQueries);

            item.Suggestion = "dulcimer";
            related.Update(item);
            // Updating an item that has no id adds it, so "zither" ends up with two suggestions;
            // GetByQuery matches "Zither" regardless of case.
            related.Update(Query("zither", "koto"));
            Assert.Equal(new[] { "dulcimer", "koto" }, related.GetByQuery("Zither").Select(q => q.Suggestion).OrderBy(s => s));

            related.Delete(item.Id);
            Assert.Equal(new[] { "koto" }, related.GetByQuery("zither").Select(q => q.Suggestion));
            // After Delete, GetItem throws rather than returning null.
            Assert.ThrowsAny<Exception>(() => related.GetItem(item.Id));
        }

        [Fact]
        public void SameQueryAndSuggestionOrASuggestionTheQueryHasIsADuplicate()
        {
            var sitar = related.Add(Query("sitar", "sarod"));
            var veena = related.Add(Query("sitar", "veena"));

            // A suggestion equal to its own query, ignoring case, is rejected; so is a repeated
            // query and suggestion pair, whether it comes from an add or from an update.
            Assert.Contains("has the same suggestion", Assert.ThrowsAny<Exception>(() => related.Add(Query("tabla", "Tabla"))).Message);
            Assert.Contains("was duplicated", Assert.ThrowsAny<Exception>(() => related.Add(Query("sitar", "sarod"))).Message);
            veena.Suggestion = "sarod";
            Assert.Contains("was duplicated", Assert.ThrowsAny<Exception>(() => related.Update(veena)).Message);
            // VerifyDuplicate reports veena, now equal to sitar's pair, but not sitar, which
            // matches only itself.
            Assert.True(related.VerifyDuplicate(veena));
            Assert.False(related.VerifyDuplicate(sitar));
            related.Update(sitar);
            Assert.False(related.VerifyDuplicate(Query("sitar", "sarangi")));
        }

        [Fact]
        public void AQueryWithAnAmpersandIsSentWhole()
        {
            related.Add(Query("salt & pepper", "seasoning"));

            // The whole "salt & pepper" is matched, so the repeat is caught and GetByQuery returns
            // exactly the one pair.
            Assert.Contains("was duplicated", Assert.ThrowsAny<Exception>(() => related.Add(Query("salt & pepper", "seasoning"))).Message);
            Assert.Equal(new[] { "seasoning" }, related.GetByQuery("salt & pepper").Select(q => q.Suggestion));
        }

        [Fact]
        public void ListsPageByLanguageAndGetByQueryPagesThroughAll()
        {
            new[] { "gong", "bell", "chime" }.ToList().ForEach(s => related.Add(Query("tamtam", s)));

            related.GetList("en-US", 1, 2, out int total);
            // The first call only reads total; (total + 1) / 2 pages of two cover every record,
            // e.g. 5 records give 3 pages with the last page holding one.
            var pages = Enumerable.Range(1, (total + 1) / 2).Select(p => related.GetList("en-US", p, 2, out total)).ToList();
            var all = pages.SelectMany(p => p).ToList();
            Assert.True(pages.All(p => p.Count > 0 && p.Count <= 2));
            Assert.Equal(total, all.Select(q => q.Id).Distinct().Count());
            Assert.Equal(3, all.Count(q => q.Query == "tamtam" && q.LanguageId == 1033));
            // No pairs exist for sv-SE, so the page is empty and total is set to 0.
            Assert.Empty(related.GetList("sv-SE", 1, 10, out total));
            Assert.Equal(0, total);

            var config = EPiServer.Find.Configuration.GetConfiguration();
            using (var web = new WebClient())
            {
                // 1001 suggestions for one query are posted straight to the Find service, and
                // GetByQuery must return every one of them.
                for (var i = 0; i < 1001; i++)
                {
                    web.UploadString(config.ServiceUrl + config.DefaultIndex + "/_didyoumean/", "{\"query\":\"celesta\",\"suggestion\":\"s" + i + "\"}");
                }
            }
            Assert.Equal(1001, related.GetByQuery("celesta").Select(q => q.Suggestion).Distinct().Count());
        }
    }
}

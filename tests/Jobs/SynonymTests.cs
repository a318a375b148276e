/*
 * Exercises EpiFindSynonyms, which stores synonym sets and mirrors them into Find's synonym list,
 * each set becoming pairs from its base term to every other term. Tests compare the pairs read
 * straight from Find with the stored terms, and check that keyword searches reach content through
 * a synonym. They also cover update, delete, a full resync, the duplicate rules, and rollback when
 * saving fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Find.Optimizations;
using EPiServer.Find.Optimizations.Synonyms;
using EPiServer.Find.Optimizations.Synonyms.Api;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Provider;
using Jallavik.Cms.Find.Strategies;
using Jallavik.Cms.Search;
using Jallavik.Cms.Search.Expressions;
using Xunit;

namespace Jallavik.Cms.Find.Tests.Jobs
{
    [Collection("Find")]
    public class SynonymTests
    {
        private readonly FindFixture find;
        private readonly EpiFindSynonyms synonyms = new EpiFindSynonyms();

        public SynonymTests(FindFixture find)
        {
            this.find = find;
        }

        private static SynonymSet Set(params string[] terms)
        {
            // Sets default to language 1033; With changes the language or id inline.
            return new SynonymSet { LanguageId = 1033, Terms = terms.Select(t => new SynonymSetTerm { Term = t }).ToList() };
        }

        private List<Synonym> FindSynonyms()
        {
            // Reads up to 10000 synonyms directly from Find, independent of the stored sets.
            return find.Client.Optimizations().Synonyms().List(10000, 0, null).Hits.ToList();
        }

        // The Find synonyms that touch a word, as "phrase>synonym".
        private List<string> Pairs(string word)
        {
            // Ordinal order puts upper case first, so "kayak>Dinghy" sorts before "kayak>canoe".
            return FindSynonyms().Where(s => s.Phrase == word || s.To == word).Select(s => s.Phrase + ">" + s.To).OrderBy(p => p, StringComparer.Ordinal).ToList();
        }

        private static List<string> Terms(SynonymSet set)
        {
            return set.Terms.Select(t => t.Term).OrderBy(t => t, StringComparer.Ordinal).ToList();
        }

        private static List<string> Search(string text)
        {
            var criteria = new KeywordSearchCriteria { QueryText = text, ReturnProperties = { PropertyExpression.CreateStringProperty("ebicontentid") } };
            return new EpiFindSearchProvider().Search(criteria).Results.Select(r => Convert.ToString(r["ebicontentid"])).ToList();
        }

        [Fact]
        public void AddSendsTermsToFindStoresThemAndSearchFindsContentBySynonym()
        {
            var content = FindFixture.AddContent(700, title: "Kayak rental");
            new FindContentStrategy().OnAfterPublishContent(content, new CmsEventArgs { RequestInformation = new EkRequestInformation { ContentLanguage = 1033 } });
            find.WaitForDocument("700_1033");
            // Before the set exists, "canoe" must not find the kayak content.
            Assert.DoesNotContain("700", Search("canoe"));

            var set = synonyms.Add(Set("kayak", "canoe", "Dinghy"));

            Assert.NotEqual(Guid.Empty, set.Id);
            // Find keeps the terms as given and bidirectional, while the stored terms come back
            // lower-cased, so "Dinghy" is read as "dinghy".
            Assert.Equal(new[] { "kayak>Dinghy", "kayak>canoe" }, Pairs("kayak"));
            Assert.True(FindSynonyms().Where(s => s.Phrase == "kayak").All(s => s.Bidirectional));
            Assert.Equal(new[] { "canoe", "dinghy", "kayak" }, Terms(synonyms.GetItem(set.Id)));
            Assert.Contains(synonyms.GetList(1033), s => s.Id == set.Id && s.Terms.Count == 3);
            // -1 lists sets of every language, and 1053 lists none of these.
            Assert.Contains(synonyms.GetList(-1), s => s.Id == set.Id);
            Assert.DoesNotContain(synonyms.GetList(1053), s => s.Id == set.Id);
            Assert.Contains("700", Search("canoe"));
            Assert.Contains("700", Search("dinghy"));
        }

        [Fact]
        public void UpdateAddsNewSetsJoinsAddedTermsToTheBaseAndRebuildsWhenTermsGo()
        {
            var set = Set("violin", "fiddle", "viola");
            // An id the store doesn't know makes Update add the set.
            set.Id = Guid.NewGuid();
            synonyms.Update(set);
            Assert.Equal(new[] { "fiddle", "viola", "violin" }, Terms(synonyms.GetItem(set.Id)));

            set = synonyms.GetItem(set.Id);
            set.Terms.Add(new SynonymSetTerm { Term = "cello" });
            synonyms.Update(set);
            // An added term is joined to the base term, violin, like the others.
            Assert.Equal(new[] { "violin>cello", "violin>fiddle", "violin>viola" }, Pairs("violin"));
            Assert.Equal(new[] { "cello", "fiddle", "viola", "violin" }, Terms(synonyms.GetItem(set.Id)));

            // Dropping terms rebuilds the pairs: fiddle now comes first, so the only pair is
            // fiddle>violin and cello leaves Find.
            synonyms.Update(Set("fiddle", "violin").With(s => s.Id = set.Id));
            Assert.Equal(new[] { "fiddle>violin" }, Pairs("violin"));
            Assert.Empty(Pairs("cello"));
            Assert.Equal(new[] { "fiddle", "violin" }, Terms(synonyms.GetItem(set.Id)));
        }

        [Fact]
        public void DeleteRemovesTheFindSynonymsAndTheRows()
        {
            var set = synonyms.Add(Set("sofa", "couch", "settee"));

            synonyms.Delete(set.Id, 1033);

            Assert.Null(synonyms.GetItem(set.Id));
            Assert.Empty(Pairs("sofa"));
        }

        [Fact]
        public void SyncClearsEveryFindSynonymAndAddsTheStoredSetsAgain()
        {
            // Twelve terms give eleven pairs, and the stray synonym added straight to Find has no
            // stored set.
            var set = synonyms.Add(Set("alpha", "b1", "b2", "b3", "b4", "b5", "b6", "b7", "b8", "b9", "b10", "b11"));
            find.Client.Optimizations().Synonyms().Add(new Synonym("stray", "orphan", true), EPiServer.Find.Language.All);

            synonyms.Sync();

            Assert.Empty(Pairs("stray"));
            Assert.Equal(11, Pairs("alpha").Count);
            // After a sync, Find holds exactly one pair for each non-base term of every stored
            // set.
            Assert.Equal(synonyms.GetList(-1).Sum(s => s.Terms.Count - 1), FindSynonyms().Count);
            Assert.Equal(12, synonyms.GetItem(set.Id).Terms.Count);
        }

        [Fact]
        public void SyncThatMeetsADuplicateKeepsEveryStoredSet()
        {
            // A set for all languages (0) is checked against every set, a set of one language only against its own.
            var all = synonyms.Add(Set("mango", "manga").With(s => { s.LanguageId = 0; s.Id = new Guid("ffffffff-0000-0000-0000-000000000000"); }));
            var one = synonyms.Add(Set("mango", "mangifera").With(s => s.Id = new Guid("00000000-0000-0000-0000-000000000001")));
            try
            {
                // Sync fails on the overlapping "mango" yet leaves both stored sets intact.
                Assert.Throws<DuplicateSynonymException>(() => synonyms.Sync());

                Assert.Equal(new[] { "manga", "mango" }, Terms(synonyms.GetItem(all.Id)));
                Assert.Equal(new[] { "mangifera", "mango" }, Terms(synonyms.GetItem(one.Id)));
            }
            finally
            {
                // Removed in finally so the conflicting sets can't make later syncs fail.
                synonyms.DeleteSynonymSet(all.Id, 0, false);
                synonyms.DeleteSynonymSet(one.Id, 1033, false);
            }
        }

        [Fact]
        public void RepeatedTermOrTermOfAnotherSetOfTheLanguageIsADuplicate()
        {
            // Terms compare ignoring case and trailing spaces, so "Oboe " repeats "oboe".
            Assert.Throws<DuplicateSynonymException>(() => synonyms.Add(Set("oboe", "shawm", "Oboe ")));
            var set = synonyms.Add(Set("oboe", "bassoon"));
            // A term already in another 1033 set, in any case, is rejected both on add and on an
            // update that adds a set.
            Assert.Throws<DuplicateSynonymException>(() => synonyms.Add(Set("clarinet", "Bassoon")));
            Assert.Throws<DuplicateSynonymException>(() => synonyms.Update(Set("recorder", "flageolet", "oboe").With(s => s.Id = Guid.NewGuid())));

            // The same terms are allowed in another language, and a set may keep its own terms
            // when it is updated.
            synonyms.Add(Set("clarinet", "bassoon").With(s => s.LanguageId = 1053));
            synonyms.Update(Set("oboe", "bassoon", "hautbois").With(s => s.Id = set.Id));
            Assert.Equal(3, synonyms.GetItem(set.Id).Terms.Count);
        }

        [Fact]
        public void FailureInsideRollsBackAndThrowsSynonymSetNotSaved()
        {
            // A null term makes saving fail with SynonymSetNotSavedException, and nothing is
            // stored.
            var broken = Set("harp", "lyre", null);
            Assert.Throws<SynonymSetNotSavedException>(() => synonyms.Add(broken));
            Assert.Null(synonyms.GetItem(broken.Id));

            var set = synonyms.Add(Set("flute", "piccolo", "fife"));
            // A failed update rolls back, keeping the earlier three terms.
            Assert.Throws<SynonymSetNotSavedException>(() => synonyms.Update(Set("flute", "piccolo", null).With(s => s.Id = set.Id)));
            Assert.Equal(new[] { "fife", "flute", "piccolo" }, Terms(synonyms.GetItem(set.Id)));
        }
    }

    internal static class SynonymSetExtensions
    {
        /// <summary>
        /// Applies change and returns the same set, so a set can be built and adjusted in one
        /// expression.
        /// </summary>
        public static SynonymSet With(this SynonymSet set, Action<SynonymSet> change)
        {
            change(set);
            return set;
        }
    }
}

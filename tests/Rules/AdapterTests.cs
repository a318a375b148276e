// The folder adapter's ancestors and the taxonomy adapter's path split, on data kept in the CMS stand-in's store (in the
// "Find" collection, so that no other test resets the store meanwhile).
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// xUnit runs the tests of one collection one after another, and it creates a new instance of
    /// this class for each test and disposes it afterwards.
    /// </summary>
    [Collection("Find")]
    public class AdapterTests : IDisposable
    {
        /// <summary>
        /// Removes every row these tests add, since all of them use ids from 9100 up. The root
        /// folder with id 0 is below that bound and stays, which RootFolderHasOnlyItselfAsAncestor
        /// relies on.
        /// </summary>
        public void Dispose()
        {
            CmsStore.Folders.RemoveAll(f => f.Id >= 9100);
            CmsStore.Taxonomies.RemoveAll(t => t.Id >= 9100);
        }

        [Fact]
        public void FolderAncestorsRunFromTheFolderUpToTheRoot()
        {
            // Parent id 0 hangs Sites under the store's root folder, so the ancestor walk from
            // News ends at "0 Root".
            CmsStore.Folders.Add(new FolderData { Id = 9100, ParentId = 0, Name = "Sites" });
            var folder = new FolderData { Id = 9101, ParentId = 9100, Name = "News", PrivateContent = true };
            CmsStore.Folders.Add(folder);

            var adapted = new FolderAdapter().Adapt(folder);

            // IdPath and Path leave the root out, while Ancestors below include it and start with
            // the folder itself.
            Assert.Equal("/9100/9101/", adapted.IdPath);
            Assert.Equal("/Sites/News/", adapted.Path);
            Assert.True(adapted.IsPrivate);
            Assert.Equal(new[] { "9101 News", "9100 Sites", "0 Root" }, adapted.Ancestors.Select(a => a.Id + " " + a.Name));
        }

        [Fact]
        public void RootFolderHasOnlyItselfAsAncestor()
        {
            var adapted = new FolderAdapter().Adapt(CmsStore.Folders.Single(f => f.Id == 0));

            Assert.Equal(new[] { "0 Root" }, adapted.Ancestors.Select(a => a.Id + " " + a.Name));
        }

        [Fact]
        public void TaxonomyYieldsOneCategoryPerLevelWithoutDuplicates()
        {
            CmsStore.Taxonomies.Add(new TaxonomyData { Id = 9100, Name = "Topics", LanguageId = 1033 });
            var sport = new TaxonomyData { Id = 9101, ParentId = 9100, Name = "Sport", LanguageId = 1033 };
            var music = new TaxonomyData { Id = 9102, ParentId = 9100, Name = "Music", LanguageId = 1033 };
            CmsStore.Taxonomies.AddRange(new[] { sport, music });

            // Sport and Music share the parent Topics. The expected list holds Topics only once,
            // ahead of both children, with paths that start with a backslash and join levels with
            // one.
            var categories = new TaxonomyAdapter().Adapt(new[] { sport, music }).ToList();

            Assert.Equal(
                new[] { @"9100 Topics \Topics \9100", @"9101 Sport \Topics\Sport \9100\9101", @"9102 Music \Topics\Music \9100\9102" },
                categories.Select(c => c.Id + " " + c.Name + " " + c.Path + " " + c.IdPath));
        }

        [Fact]
        public void TaxonomyWithInconsistentPathsIsRejected()
        {
            // The name holds the backslash that separates path levels, so the name path has two
            // levels against a single id level.
            var odd = new TaxonomyData { Id = 9103, Name = @"Rock\Pop", LanguageId = 1033 };
            CmsStore.Taxonomies.Add(odd);

            // ToList enumerates the result inside the lambda, so an exception raised while
            // enumerating is caught by Throws.
            Assert.Throws<InvalidOperationException>(() => new TaxonomyAdapter().Adapt(new[] { odd }).ToList());
        }
    }
}

/*
 * Category value with an id, a path, an id path and a name, whose equality and hash ignore Name.
 */
namespace Jallavik.Cms.Find.Models
{
    public class TaxonomyCategory
    {
        /// <summary>
        /// Path, IdPath and Id start empty rather than null, so GetHashCode on a fresh instance
        /// does not hit a null reference; Name stays null.
        /// </summary>
        public TaxonomyCategory()
        {
            Path = string.Empty;
            IdPath = string.Empty;
            Id = string.Empty;
        }

        public string Id { get; set; }

        public string Path { get; set; }

        public string IdPath { get; set; }

        public string Name { get; set; }

        public override int GetHashCode()
        {
            // XOR of the three string hashes; instances that Equals finds equal have equal strings
            // and so get equal hashes.
            return Path.GetHashCode() ^ IdPath.GetHashCode() ^ Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as TaxonomyCategory;

            return other != null
                   && other.Path == this.Path
                   && other.IdPath == this.IdPath
                   && other.Id == this.Id;
        }
    }
}

/*
 * Wraps a metadata long id as a value: instances with the same Id are equal and hash alike, and
 * ToString gives the bare number.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class MetadataId
    {
        public MetadataId(long id)
        {
            Id = id;
        }

        public long Id { get; private set; }

        public override string ToString()
        {
            return Id.ToString();
        }

        public override bool Equals(object obj)
        {
            var identifier = obj as MetadataId;
            return identifier != null && identifier.Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Shorthand for the constructor.
        /// </summary>
        public static MetadataId Create(long id)
        {
            return new MetadataId(id);
        }
    }
}

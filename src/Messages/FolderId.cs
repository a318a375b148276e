/*
 * Wraps a folder's long id as a value: instances with the same Id are equal and hash alike, and
 * ToString gives the bare number.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderId
    {
        public long Id { get; set; }

        public FolderId(long id)
        {
            Id = id;
        }

        public override string ToString()
        {
            return Id.ToString();
        }

        public override bool Equals(object obj)
        {
            var identifier = obj as FolderId;
            return identifier != null && identifier.Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}

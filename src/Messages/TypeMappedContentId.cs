/*
 * A ContentId whose text form carries a custom_ prefix, e.g. "custom_123_1033". It equals only
 * another TypeMappedContentId with the same id and language.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class TypeMappedContentId : ContentId
    {
        public TypeMappedContentId(string contentId, int languageId) 
            :base(contentId, languageId)
        { }

        public static TypeMappedContentId Create(string contentId, int languageId)
        {
            return new TypeMappedContentId(contentId, languageId);
        }

        public override string ToString()
        {
            return "custom_" + base.ToString();
        }

        public override bool Equals(object obj)
        {
            var contentIdItem = obj as TypeMappedContentId;

            return contentIdItem != null && 
                contentIdItem.Id == Id && 
                contentIdItem.Language == Language;
        }

        public override int GetHashCode()
        {
            // Hashing the prefixed text keeps hashes consistent with Equals, since equal instances
            // produce the same string.
            return this.ToString().GetHashCode();
        }
    }
}

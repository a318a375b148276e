/*
 * ContentData subtype that adds a string library identifier.
 */
namespace Jallavik.Cms.Find.Models
{
    public class LibraryContentData : ContentData
    {
        public string LibraryId { get; set; }
    }
}

namespace Jallavik.Cms.Find.Models
{
    /// <summary>
    /// Subtype of Content that adds no members of its own.
    /// </summary>
    public class CatalogEntry : Content
    {
    }
}

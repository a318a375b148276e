/*
 * Content subtype that adds no members; only its type differs from Content.
 */
namespace Jallavik.Cms.Find.Models
{
    public class PageBuilder : Content
    {
    }
}

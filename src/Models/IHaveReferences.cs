/*
 * Defines the end-date action enum and an interface for types that expose a settable
 * DocumentReference.
 */
namespace Jallavik.Cms.Find.Models
{
    public enum EndDateAction
    {
        NoAction,
        Expire,
        Display,
        RefreshReport
    }
    public interface IHaveReferences
    {
        DocumentReference Reference { get; set; }
    }
}

using System.Linq;

namespace Jallavik.Cms.Find.Mapping
{
    /// <summary>
    /// Marks a type as being able to map to and from a given type. Requires the type to define a method
    /// that maps a given source object to a result object.
    /// </summary>
    /// <typeparam name="TResult">The type to map to.</typeparam>
    public interface ITypeMapping<TResult> : IMappable<ContentData>
    {
        /// <summary>
        /// Map a content data to a given type.
        /// </summary>
        /// <param name="data">The data to be mapped.</param>
        /// <returns>New instance of the type with the data from source mapped onto it.</returns>
        TResult Map(ContentData data);
    }
}

namespace Jallavik.Cms.Find.Mapping
{
    /// <summary>
    /// Represents a type that can determine if it can map a given source type.
    /// </summary>
    /// <typeparam name="TSource">The type to check for mapping.</typeparam>
    public interface IMappable<TSource>
    {
        /// <summary>
        /// A predicate for a type to check if it can map a given source.
        /// </summary>
        /// <param name="data">To data that requires mapping.</param>
        /// <returns>True if this type can map the specified source.</returns>
        bool CanMap(TSource data);
    }
}

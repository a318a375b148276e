/*
 * Creates the resource provider used for resource lookups.
 */
namespace Jallavik.Cms.Find.Resources
{
    public interface IResourceProviderFactory
    {
        IResourceProvider Create();
    }
}

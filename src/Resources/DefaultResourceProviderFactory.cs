/*
 * Returns a new DefaultResourceProvider, with its own ResourceManager, on each Create call.
 */
namespace Jallavik.Cms.Find.Resources
{
    public class DefaultResourceProviderFactory : IResourceProviderFactory
    {
        public IResourceProvider Create()
        {
            return new DefaultResourceProvider();
        }
    }
}

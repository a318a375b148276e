/*
 * Looks up a resource string by id, or returns all resources keyed by id.
 */
using System.Collections.Generic;

namespace Jallavik.Cms.Find.Resources
{
    public interface IResourceProvider
    {
        string Get(string resourceId);

        Dictionary<string, string> GetAllResources();
    }
}

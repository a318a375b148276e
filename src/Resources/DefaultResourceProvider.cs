/*
 * Reads localized strings from the Messages resource embedded in the executing assembly, through
 * one ResourceManager created in the constructor. Get looks up a single string by id and returns a
 * fixed marker text when the key is missing. GetAllResources copies every entry for the current UI
 * culture into a new dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Jallavik.Cms.Find.Resources
{
    public class DefaultResourceProvider : IResourceProvider
    {
        readonly ResourceManager resourceManager;

        public DefaultResourceProvider()
        {
            this.resourceManager = new ResourceManager("Jallavik.Cms.Find.Resources.Messages", Assembly.GetExecutingAssembly());
        }

        public string Get(string resourceId)
        {
            return this.resourceManager.GetString(resourceId) ?? "RESOURCE_DOES_NOT_EXIST";
        }

        public Dictionary<string, string> GetAllResources()
        {
            Dictionary<string, string> allResources = new Dictionary<string, string>();

            // The two true flags let the set be loaded if it is not cached yet and fall back to
            // parent cultures.
            ResourceSet resourcesSet = this.resourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

            foreach (System.Collections.DictionaryEntry resource in resourcesSet)
            {
                allResources.Add(resource.Key.ToString(), resource.Value.ToString());
            }

            return allResources;

        }
    }
}

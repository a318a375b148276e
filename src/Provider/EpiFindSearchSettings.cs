namespace Jallavik.Cms.Find.Provider
{
    using Jallavik.Cms.Common;
    using Jallavik.Cms.Instrumentation;
    using Jallavik.Cms.Search;
    using Jallavik.Cms.Search.Expressions;

    /// <summary>
    /// Represents settings used to control the behavior of Jallavik's search features.
    /// </summary>
    public class EpiFindSearchSettings : ISearchSettings, ICmsObject
    {
        public EkRequestInformation RequestInformation { get; set; }

        /// <summary>
        /// Retrieves the searchsettings information.
        /// </summary>
        public SearchSettingsData GetItem()
        {
            // Each call builds a new instance; only Provider is filled in, and every other setting
            // keeps its default.
            SearchSettingsData data = new SearchSettingsData();
            data.Provider = new SearchProvider();            
            return data;
        }                
    }
}

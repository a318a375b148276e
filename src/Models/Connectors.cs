/*
 * Data shapes for a connector definition: identity, type and channel strings, a configuration made
 * of URL and pattern lists, and a schedule held as a single cron string.
 */
using System.Collections.Generic;

namespace Jallavik.Cms.Find.Models
{
    public class Connector
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string channel { get; set; }
        public ConnectorConfiguration configuration { get; set; }
        public ConnectorSchedule schedule { get; set; }

        public Connector()
        {
            // Both nested objects are created here, so a new connector never has a null
            // configuration or schedule. The lists inside the configuration still start as null
            // until they are assigned.
            configuration = new ConnectorConfiguration();

            schedule = new ConnectorSchedule();
        }
    }

    public class ConnectorConfiguration
    {
        public List<string> starting_urls { get; set; }
        public List<string> excluded_mime_type_patterns { get; set; }
        public List<string> feed_urls { get; set; }
        public List<string> included_crawl_patterns { get; set; }
        public List<string> excluded_crawl_patterns { get; set; }
        public List<string> excluded_index_patterns { get; set; }
        public List<string> remove_query_args { get; set; }
    }

    public class ConnectorSchedule
    {
        public string cron { get; set; }
    }

}

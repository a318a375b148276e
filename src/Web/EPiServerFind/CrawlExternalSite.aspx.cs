/*
 * Serves an admin-only page and a set of static page methods that manage connectors through the
 * Find service's admin HTTP API. Page_Init checks the services, loads labels, rejects non-admins
 * and computes the API URLs. Each page method instead calls InitializePageMethod, which repeats
 * the admin check and the URL setup before it sends its request. Every page method builds an
 * HttpWebRequest against BaseUrl or ConnectorApiUrl and returns the response body unchanged as a
 * string. Both URLs are static properties, rewritten on every page init and every page method
 * call, so all callers share the latest values.
 */
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Services;
using EPiServer.Find;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.UI;

namespace Jallavik.Cms.Find.Web.EPiServerFind
{
    public partial class CrawlExternalSite : System.Web.UI.Page
    {
        /// <summary>
        /// Every resource string from the resource provider, keyed as the provider returns them.
        /// </summary>
        public Dictionary<string, string> Labels { get; private set; }

        /// <summary>
        /// Index root URL, made of the service URL plus the default index name; LoadBaseUrl sets it
        /// before any request is built.
        /// </summary>
        public static string BaseUrl { get; set; }
        public static string ConnectorApiUrl { get; set; }

        protected void Page_Init(object sender, EventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The services are checked first, since LoadLabels dereferences ResourceFactory and
            // EnsurePermissions dereferences UserService.
            this.EnsureDependencies();
            this.Labels = this.LoadLabels();
            // For a non-admin the response ends here, so LoadBaseUrl is not reached.
            this.EnsurePermissions();
            LoadBaseUrl();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        [WebMethod]
        public static string SaveConnector(Connector param)
        {
            InitializePageMethod();
            ValidateParam(param);

            string apiUrl = ConnectorApiUrl;
            // With an id, the post targets that connector through the id query parameter; without
            // one, the body is posted to ConnectorApiUrl as it stands.
            if (!string.IsNullOrWhiteSpace(param.id))
            {
                apiUrl = string.Format("{0}?id={1}", ConnectorApiUrl, Uri.EscapeDataString(param.id));
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(apiUrl));
            request.Method = "POST";


            // A schedule whose cron is blank is dropped, so the JSON carries a null schedule
            // instead of one with an empty cron expression.
            if (param.schedule != null && String.IsNullOrWhiteSpace(param.schedule.cron))
            {
                param.schedule = null;
            }

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // The whole Connector is serialized by Json.NET with default settings, so property
                // names go out as declared, for example starting_urls.
                streamWriter.Write(JsonConvert.SerializeObject(param));
                streamWriter.Flush();
                streamWriter.Close();
            }

            // GetResponse throws WebException for error statuses, so API failures reach the
            // page-method caller as exceptions, not as a returned body.
            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Checks run in order: name, then type, then the first URL of the list that matches the
        /// type. The first failure throws an Exception carrying a localized message. Only the first
        /// URL is checked, so a crawler whose starting_urls hold a valid absolute URL followed by a
        /// blank entry passes.
        /// </summary>
        private static void ValidateParam(Connector param)
        {
            if (string.IsNullOrWhiteSpace(param.name))
            {
                throw new Exception(ApplicationServices.ResourceFactory.Create().Get("NameBlank"));
            }

            if (string.IsNullOrWhiteSpace(param.type))
            {
                throw new Exception(ApplicationServices.ResourceFactory.Create().Get("TypeBlank"));
            }

            // Only the exact value crawler is checked through starting_urls; any other type is
            // validated as a feed through feed_urls.
            if (param.type == "crawler")
            {
                if (param.configuration.starting_urls.Any() == false
                                            || String.IsNullOrWhiteSpace(param.configuration.starting_urls.First()))
                {
                    throw new Exception(ApplicationServices.ResourceFactory.Create().Get("StartingUrlBlank"));
                }

                if (Uri.IsWellFormedUriString(param.configuration.starting_urls.First(), UriKind.Absolute) == false)
                {
                    throw new Exception(ApplicationServices.ResourceFactory.Create().Get("UrlInvalid"));
                }
            }
            else
            {
                if (param.configuration.feed_urls.Any() == false
                                            || String.IsNullOrWhiteSpace(param.configuration.feed_urls.First()))
                {
                    throw new Exception(ApplicationServices.ResourceFactory.Create().Get("FeedUrlBlank"));
                }

                if (Uri.IsWellFormedUriString(param.configuration.feed_urls.First(), UriKind.Absolute) == false)
                {
                    throw new Exception(ApplicationServices.ResourceFactory.Create().Get("UrlInvalid"));
                }
            }
        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public static string GetConnector(int size = 10, int page = 1)
        {
            InitializePageMethod();
            // The page number becomes a zero-based offset: size 10 and page 3 give from=20, and
            // page 1 gives from=0.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}?size={1}&from={2}", ConnectorApiUrl, size, (page - 1) * size)));
            request.Method = "GET";
            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public static string GetConnectorStatus()
        {
            InitializePageMethod();
            // Job status is read from the index-level _admin path, not from ConnectorApiUrl.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/_admin/connector_job/status?size=1000", BaseUrl)));
            request.Method = "GET";
            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        [WebMethod]
        public static string DeleteConnector(string id)
        {
            InitializePageMethod();
            // A blank id sends no request and throws the localized IdBlank message instead.
            if (!string.IsNullOrWhiteSpace(id))
            {
                // The id is escaped into the path, so characters such as a slash or a space stay
                // inside one path segment.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/{1}", ConnectorApiUrl, Uri.EscapeDataString(id))));
                request.Method = "DELETE";
                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    return result;
                }
            }
            
            throw new Exception(ApplicationServices.ResourceFactory.Create().Get("IdBlank"));
        }

        [WebMethod]
        public static string StartConnectorJob(string id)
        {
            InitializePageMethod();
            // There is no blank check here; a null id makes Uri.EscapeDataString throw
            // ArgumentNullException before any request is sent.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/_admin/connector_job/start/{1}", BaseUrl, Uri.EscapeDataString(id))));
            request.Method = "GET";
            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        [WebMethod]
        public static string StopConnectorJob(string id)
        {
            InitializePageMethod();
            // Works like StartConnectorJob, using the stop path.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/_admin/connector_job/stop/{1}", BaseUrl, Uri.EscapeDataString(id))));
            request.Method = "GET";
            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }
        /// <summary>
        /// Sets 401 and ends the response; Response.End stops further page processing for this
        /// request.
        /// </summary>
        private void EnsurePermissions()
        {
            if (!HasPermission())
            {
                Response.StatusCode = 401;
                Response.StatusDescription = "Not authorized";
                Response.End();
            }
        }

        // Page methods skip Page_Init: they check the user and load the URLs themselves.
        private static void InitializePageMethod()
        {
            if (!HasPermission())
            {
                throw new UnauthorizedAccessException("Not authorized");
            }

            LoadBaseUrl();
        }

        private static bool HasPermission()
        {
            // The current user's admin flag decides both page access and every page method call.
            return ApplicationServices.UserService.GetCurrentUser().IsAdmin;
        }

        private static void LoadBaseUrl()
        {
            var configuration = EPiServer.Find.Configuration.GetConfiguration();
            // Trailing slashes are trimmed so that exactly one slash joins the service URL and the
            // index name; a service URL ending in /find/ with index idx gives .../find/idx.
            BaseUrl = configuration.ServiceUrl.TrimEnd('/') + "/" + configuration.DefaultIndex;
            // The connector endpoint ends in a slash; SaveConnector appends a query string to it
            // and DeleteConnector a path segment.
            ConnectorApiUrl = BaseUrl + "/_admin/connector/";
        }

        private Dictionary<string, string> LoadLabels()
        {
            return ApplicationServices.ResourceFactory.Create().GetAllResources();
        }

        private void EnsureDependencies()
        {
            // Only the two services this page uses are checked.
            if (ApplicationServices.ResourceFactory == null
        || ApplicationServices.UserService == null)
            {
                throw new InvalidOperationException("The EPiServer Find connector's services have not been setup. Please ensure that the Start() method has been invoked on JallavikFindBootstrapper.");
            }
        }
    }
}

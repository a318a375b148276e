/*
 * Base class for HTTP access to the Find service. Each instance owns one HttpClient whose base
 * address is the configured service URL plus the default index, and derived classes choose an
 * endpoint through ControllerName. GET, POST and DELETE build the path as ControllerName, a slash,
 * then url, and deserialize the JSON reply with null values and unknown members ignored. Request
 * bodies are serialized with camel-case names.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Jallavik.Cms.Find.Provider
{
    public class FindClient
    {
        private HttpClient _client;

        public FindClient()
        {
            _client = new HttpClient();
            _client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // BaseAddress ends in a slash, so relative paths are appended under the index instead
            // of replacing its last segment.
            _client.BaseAddress = new Uri(BaseAddress);
        }

        protected string BaseAddress
        {
            get
            {
                EPiServer.Find.Configuration c = EPiServer.Find.Configuration.GetConfiguration();

                return c.ServiceUrl + c.DefaultIndex + "/";
            }
        }

        /// <summary>
        /// Derived classes must override this. Left unset it is null, and the path becomes a
        /// leading slash plus url, which resolves from the host root rather than under the index.
        /// </summary>
        protected virtual string ControllerName { get; }

        protected StringContent GetContent<T>(T content)
        {
            // Dates are written in the Microsoft \/Date(ms)\/ form, and property names in camel
            // case.
            var settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                ,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return new StringContent(JsonConvert.SerializeObject(content, settings), Encoding.UTF8, "application/json");
        }

        protected async Task<T> GET<T>(string url)
        {
            // The status code is not checked, so an error body is parsed into T as well; an empty
            // body deserializes to null.
            using (HttpResponseMessage ResponseMessage = await _client.GetAsync(ControllerName + "/" + url))
            {
                using (HttpContent Content = ResponseMessage.Content)
                {
                    var settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    , MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    return JsonConvert.DeserializeObject<T>(await Content.ReadAsStringAsync(), settings);
                }
            }
        }

        protected async Task<T1> POST<T1, T2>(string url, T2 content)
        {
            using (HttpResponseMessage ResponseMessage = await _client.PostAsync(ControllerName + "/" + url, GetContent(content)))
            {
                // Only a 200 reply is parsed; any other status, including 201, returns
                // default(T1), which is null for the response classes used here.
                if (ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    using (HttpContent Content = ResponseMessage.Content)
                    {
                        var settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                            , MissingMemberHandling = MissingMemberHandling.Ignore
                            , ContractResolver = new CamelCasePropertyNamesContractResolver()
                        };
                        return JsonConvert.DeserializeObject<T1>(await Content.ReadAsStringAsync(), settings);
                    }
                }
            }

            return default(T1);
        }

        protected async Task<T> DELETE<T>(string url)
        {
            // The reply is read as in GET, with no status-code check.
            using (HttpResponseMessage ResponseMessage = await _client.DeleteAsync(ControllerName + "/" + url))
            {
                using (HttpContent Content = ResponseMessage.Content)
                {
                    var settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                        , MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    return JsonConvert.DeserializeObject<T>(await Content.ReadAsStringAsync(), settings);
                }
            }
        }
    }
}

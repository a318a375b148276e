/*
 * Posts the given form values to a URL through a WebClient that is disposed after each call.
 * Failures are not caught here, so they propagate to the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Jallavik.Cms.Find.EsyncNotification
{
    [ExcludeFromCodeCoverage]
    public class WebRequestService : IWebRequestService
    {
        public void IssueWebRequest(string Uri, NameValueCollection postValues)
        {
            using (var webClient = new WebClient())
            {
                webClient.UploadValues(Uri, postValues);
            }
        }
    }
}

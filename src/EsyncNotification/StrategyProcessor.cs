/*
 * Decides, from which side raised the completion event and the sync direction, whether a site
 * needs reindexing, then posts action=reindex to that site's search handler. Logging and HTTP go
 * through the injected services, so the processor holds no other state.
 */
namespace Jallavik.Cms.Find.EsyncNotification
{
    using Jallavik.Cms.CoreService;
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;


    public class StrategyProcessor
    {

        private IWebRequestService webRequestService { get; set; }

        private ILogService logService { get; set; }


        public StrategyProcessor(IWebRequestService webrequest, ILogService log)
        {
            webRequestService = webrequest;
            logService = log;
        } 
       
        /// <summary>
        /// A local notification reindexes localUrl only for PeerToLocal or Bidirectional, and a
        /// peer notification reindexes remoteUrl only for LocalToPeer or Bidirectional. For
        /// example, true with LocalToPeer logs the parameters and sends no request.
        /// </summary>
        public void NotifySite(bool LocalNotification, SyncDirection direction, string localUrl, string remoteUrl )
        {
            logService.Log(String.Format("parameters:localnotification?{0},direction?{1}",LocalNotification.ToString(),direction.ToString()));

            if (LocalNotification)
            {
                if (direction == SyncDirection.PeerToLocal || direction == SyncDirection.Bidirectional)
                {
                    InitiateFullCrawl(localUrl);
                }
            }
            else
            {
                if (direction == SyncDirection.LocalToPeer || direction == SyncDirection.Bidirectional)
                {
                    InitiateFullCrawl(remoteUrl);
                }
            }
        }

        private void InitiateFullCrawl(string siteToRecrawl)
        {
            // The root URL is joined with a slash, so a root that already ends in a slash produces
            // a double slash.
            var endpoint = String.Format("{0}/EPiServerFind/FindService.ashx", siteToRecrawl);
            logService.Log(String.Format("notifying site:{0}",endpoint));

            webRequestService.IssueWebRequest(endpoint, new NameValueCollection() { { "action", "reindex" } });
        }
    }
}

/*
 * Hooks the CMS sync engine's two completion callbacks and forwards each to a StrategyProcessor,
 * which decides whether a site should be asked to reindex. The peer callback passes false as the
 * first argument and the local callback passes true. Both also pass the profile's sync direction
 * and the local and remote site root URLs.
 */
namespace Jallavik.Cms.Find.EsyncNotification
{
    using System;
    using System.Diagnostics;
    using Jallavik.Cms.CoreService;
    using System.Web.Services.Protocols;
    using Jallavik.Cms.Extensibility;
using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class FindStrategy : ESyncNotificationStrategy
    {
        private StrategyProcessor _processor;

        /// <summary>
        /// Built on first access with the real web request service and the event-log logger, then
        /// reused for later callbacks on this instance.
        /// </summary>
        private StrategyProcessor processor
        {
            get
            {
                if (_processor == null)
                {
                    _processor = new StrategyProcessor(new WebRequestService(),new LogService());
                }
                return _processor;
            }
        }

        public override void OnAfterESyncRunCompleteFromPeer(PeerServerDetails peerDetails, SyncSpecificDetails details, SyncProfile syncProfileData)
        {
            processor.NotifySite(false,syncProfileData.SyncConfig.Direction.Value,syncProfileData.LocalSiteConfig.WebSiteRootUrl,syncProfileData.RemoteSiteConfig.WebSiteRootUrl);

        }

        public override void OnAfterESyncRunCompleteFromLocal(SyncSpecificDetails details, SyncProfile syncProfileData)
        {
            processor.NotifySite(true,syncProfileData.SyncConfig.Direction.Value,syncProfileData.LocalSiteConfig.WebSiteRootUrl, syncProfileData.RemoteSiteConfig.WebSiteRootUrl);
        }
    }

    [ExcludeFromCodeCoverage]
    public class LogService : ILogService
    {

        public void Log(string message)
        {
            var trace = new StackTrace();
            // Frame 1 is the method that called Log, so a call from NotifySite is logged as
            // "FindStrategy:NotifySite:parameters:...".
            message = String.Format("FindStrategy:{0}:{1}", trace.GetFrame(1).GetMethod().Name, message);
            // Each message becomes an Information entry in the Windows event log under the source
            // "FindStrategy".
            EventLog.WriteEntry("FindStrategy", message, EventLogEntryType.Information);
        }
    }
}

/*
 * Abstractions for logging and posting web requests, so StrategyProcessor can be built with
 * substitute implementations.
 */
using System;
using System.Collections.Specialized;
using Jallavik.Cms.CoreService;

namespace Jallavik.Cms.Find.EsyncNotification
{
    public interface ILogService
    {
        void Log(String message);
    }

    public interface IWebRequestService
    {
        void IssueWebRequest(String Uri, NameValueCollection postValues);
    }
}

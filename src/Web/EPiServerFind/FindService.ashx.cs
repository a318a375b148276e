/*
 * HTTP handler that lets a local request trigger a full reindex. It reads the action form field,
 * passes it with Request.IsLocal to FindServiceViewModel, and writes back the returned status code
 * and plain-text message.
 */
using Jallavik.Cms.Find.Services;
using System.Web;

namespace Jallavik.Cms.Find.Web.EPiServerFind
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FindService : IHttpHandler
    {
        public FindServiceViewModel ViewModel { get; private set; }

        private void Initialize()
        {
            this.ViewModel = new FindServiceViewModel(
                ApplicationServices.IndexingService);
        }

        public void ProcessRequest(HttpContext context)
        {
            Initialize();

            var result = ViewModel.ExecuteServiceCall(context.Request.IsLocal, context.Request.Form["action"]);
			
            context.Response.ContentType = "text/plain";
			context.Response.StatusCode = result.Item1;
            context.Response.Write(result.Item2);
        }

        public bool IsReusable => false;
    }
}

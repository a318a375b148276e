/*
 * Runs a list of registered health checks, each against a freshly created resource provider, and
 * yields one ComponentStatus per check.
 */
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Services
{
	public class ApplicationStatusService 
	{
		private readonly List<System.Func<IResourceProvider, ComponentStatus>> statusChecks;
		private readonly IResourceProviderFactory resourceProviderFactory;

		public ApplicationStatusService(IResourceProviderFactory resourceProviderFactory)
		{
			this.resourceProviderFactory = resourceProviderFactory;
			statusChecks = new List<System.Func<IResourceProvider, ComponentStatus>>();
		}

		/// <summary>
		/// Returns this so registrations can be chained, and checks keep their registration order.
		/// </summary>
		public ApplicationStatusService CheckStatusWith(System.Func<IResourceProvider, ComponentStatus> statusCheck)
		{
			statusChecks.Add(statusCheck);
			return this;
		}

		public IEnumerable<ComponentStatus> Check()
		{
			// Select is lazy: no check runs and no provider is created until the result is
			// enumerated, and enumerating twice runs every check again.
			return statusChecks.Select(check => check(resourceProviderFactory.Create()));
		}
	}
}

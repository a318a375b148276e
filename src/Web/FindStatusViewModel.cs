/*
 * Holds the state behind the status page: component health and a queue of messages for the user.
 * CheckStatus rebuilds the component list from the status service. IndexAll and IncrementalCrawl
 * start work through the indexing service, and each queues the same index message. The page builds
 * one instance per request.
 */
using Jallavik.Cms.Find.Resources;
using Jallavik.Cms.Find.Services;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find.Web
{
    public class FindStatusViewModel
	{
        private readonly IResourceProvider resources;
        private readonly ApplicationStatusService statusService;
        private readonly IndexingService indexingService;
        private readonly UserService userService;

		public FindStatusViewModel(IResourceProvider resources, ApplicationStatusService statusService, IndexingService indexingService, UserService userService)
		{
            this.resources = resources;
            this.statusService = statusService;
            this.indexingService = indexingService;
            this.userService = userService;
            InformationalMessages = new List<MessageViewModel>();
            Status = new SystemStatusViewModel();
        }

		public List<MessageViewModel> InformationalMessages { get; private set; }

		public SystemStatusViewModel Status { get; private set; }

		public bool HasPermission()
		{
			return this.userService.GetCurrentUser().IsAdmin;
		}

		public void CheckStatus()
		{
			// Clearing first means that repeated calls in one request, such as in Page_Load and
			// again after an action, replace rows instead of duplicating them.
			this.Status.Components.Clear();
			this.Status.Components.AddRange(statusService.Check().Select(cs => new ComponentStatusViewModel
			{
				Name = cs.Component,
				Message = cs.Message,
				IsOk = cs.IsOk
			}));
		}

		public void IndexAll()
		{
			this.indexingService.IndexAll();
			this.InformationalMessages.Add(new MessageViewModel
			{
				Heading = this.resources.Get("indexAllMessageHeading"),
				Body = this.resources.Get("indexAllMessageBody"),
			});
		}

		public void IncrementalCrawl()
		{
			// Uses the same resource keys as IndexAll, so both actions show the same message.
			this.indexingService.IncrementalCrawl();
			this.InformationalMessages.Add(new MessageViewModel
			{
				Heading = this.resources.Get("indexAllMessageHeading"),
				Body = this.resources.Get("indexAllMessageBody"),
			});
		}
	}
}

/*
 * Code-behind for an admin status page that shows the health of each Find component and lets an
 * administrator start a full index or an incremental crawl. Page_Init builds a FindStatusViewModel
 * from the application services, checks admin rights and writes the index URL into a hidden field.
 * Page_Load fills in the component status. On postback the button handlers run after Load, start
 * the chosen job and refresh the status. PreRender then binds messages and status to the
 * repeaters, so they show the state after any action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Resources;
using Jallavik.Cms.Find.Services;

namespace Jallavik.Cms.Find.Web
{
	/// <summary>
	/// One row of the status repeater, copied from a component check result by
	/// FindStatusViewModel.CheckStatus.
	/// </summary>
	public class ComponentStatusViewModel
	{
		public string Name { get; set; }
		public string Message { get; set; }
		public bool IsOk { get; set; }
	}

	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public partial class Default : Page
	{
		public FindStatusViewModel ViewModel { get; private set; }
		public Dictionary<string, string> Labels { get; private set; }

		protected void Page_Init(object sender, EventArgs e)
		{
			Initialize();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			this.ViewModel.CheckStatus();
		}

		protected void Page_PreRender(object sender, EventArgs e)
		{
			this.Bind();
		}

		private void Initialize()
		{
			this.EnsureDependencies();
			this.ViewModel = new FindStatusViewModel(
				ApplicationServices.ResourceFactory.Create(),
				ApplicationServices.StatusService,
				ApplicationServices.IndexingService,
				ApplicationServices.UserService);

			this.Labels = this.LoadLabels();
			this.EnsurePermissions();
			LoadBaseUrl();
		}

		private void LoadBaseUrl()
		{
			var configuration = EPiServer.Find.Configuration.GetConfiguration();
			// Here the index URL goes into the BaseUrl hidden field rather than into a static
			// property.
			BaseUrl.Value = configuration.ServiceUrl.TrimEnd('/') + "/" + configuration.DefaultIndex;
		}

		private Dictionary<string, string> LoadLabels()
		{
			var resources = ApplicationServices.ResourceFactory.Create();
			// Fixed key set for the page. Each value is looked up under its own key, except title,
			// brand and navToggle, which map to differently named resources.
			return new Dictionary<string, string>
			{
				{ "title", resources.Get("providerStatusPageTitle") },
				{ "brand", resources.Get("episerverFindProvider") },
				{ "navToggle", resources.Get("toggleNavigation") },
				{ "indexAllContent", resources.Get("indexAllContent") },
				{ "incrementalCrawl", resources.Get("incrementalCrawl") },
				{ "systemStatus", resources.Get("systemStatus") },
				{ "close", resources.Get("close") },
				{ "refreshPage", resources.Get("refreshPage") },
				{ "searchPhrase", resources.Get("searchPhrase") },
				{ "numberOfQueries", resources.Get("numberOfQueries") },
				{ "numberOfSearches", resources.Get("numberOfSearches") },
				{ "peopleWhoSearchedFor", resources.Get("peopleWhoSearchedFor") },
				{ "alsoSearchedFor", resources.Get("alsoSearchedFor") },
			};
		}

		protected void OnIndexAll(Object sender, EventArgs e)
		{
			var crawlHistoryRepository = new CrawlHistoryRepository();
			var crawlStatus = crawlHistoryRepository.GetCurrentStatus();
			// The status is compared as the enum name text. While a crawl runs, a message is
			// queued and no job starts, so CheckStatus and the panel update are skipped too.
			if (crawlStatus.Status == CrawlStatusModel.CrawlStatus.Crawling.ToString())
			{
				var resources = ApplicationServices.ResourceFactory.Create();
				var message = new MessageViewModel { Heading = resources.Get("dontCrawMessageBody") };
				this.ViewModel.InformationalMessages.Add(message);

				return;
			}

			this.ViewModel.IndexAll();
			this.ViewModel.CheckStatus();
			// Refreshes the update panel so that a partial postback shows the new status.
			this.updateStatusPanel.Update();
		}

		protected void OnIncrementalCrawl(Object sender, EventArgs e)
		{
			var crawlHistoryRepository = new CrawlHistoryRepository();
			var crawlStatus = crawlHistoryRepository.GetCurrentStatus();
			// Same running-crawl guard as OnIndexAll.
			if (crawlStatus.Status == CrawlStatusModel.CrawlStatus.Crawling.ToString())
			{
				var resources = ApplicationServices.ResourceFactory.Create();
				var message = new MessageViewModel { Heading = resources.Get("dontCrawMessageBody") };
				this.ViewModel.InformationalMessages.Add(message);

				return;
			}

			this.ViewModel.IncrementalCrawl();
			this.ViewModel.CheckStatus();
			this.updateStatusPanel.Update();
		}

		private void Bind()
		{
			this.BindMessages();
			this.BindStatus();
		}

		private void BindStatus()
		{
			// An empty component list hides the repeater.
			this.rptStatus.Visible = this.ViewModel.Status.Components.Count > 0;
			this.rptStatus.DataSource = this.ViewModel.Status.Components;
			this.rptStatus.DataBind();

			// Index-all is enabled only when every component is OK; with no components, All
			// returns true and the button stays enabled.
			this.aIndexAll.Enabled = this.ViewModel.Status.Components.All(m => m.IsOk);
		}

		private void BindMessages()
		{
			this.rptInfoMessages.DataSource = this.ViewModel.InformationalMessages;
			this.rptInfoMessages.DataBind();
		}

		private void EnsureDependencies()
		{
			if (ApplicationServices.ResourceFactory == null
				|| ApplicationServices.StatusService == null
				|| ApplicationServices.IndexingService == null
				|| ApplicationServices.UserService == null)
			{
				throw new InvalidOperationException("The EPiServer Find connector's services have not been setup. Please ensure that the Start() method has been invoked on JallavikFindBootstrapper.");
			}
		}

		private void EnsurePermissions()
		{
			// HasPermission goes through the view model, so the view model must be built before
			// this runs, as Initialize does.
			if (!this.ViewModel.HasPermission())
			{
				Response.StatusCode = 401;
				Response.StatusDescription = "Not authorized";
				Response.End();
			}
		}
	}
}

/*
 * When the private setting of a content item or a folder changes, collects the affected content
 * ids and queues an Update for each one on the content change trigger. The content service is read
 * from the indexing service at construction.
 */
using Jallavik.Cms.ContentAPI;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using System.Collections.Generic;
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindPermissionStrategy : PermissionStrategy
	{
		private ContentChangeTrigger trigger;
		private IContentService contentService;

		public FindPermissionStrategy()
		{
			trigger = ApplicationServices.ContentChangeTrigger;
			contentService = ApplicationServices.IndexingService.contentService;
		}

		public override void OnAfterUpdatePrivateSetting(long itemId, string requestType, bool enable, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			List<ContentId> contents = null;
			// requestType must equal the lower-cased enum name, such as "content" or "folder". The
			// comparison is case-sensitive, and any other value leaves contents null, so nothing
			// is sent.
			if (requestType == PermissionResultType.Content.ToString().ToLower())
			{
				contents = contentService.GetContentById(itemId);
			}
			else if (requestType == PermissionResultType.Folder.ToString().ToLower())
			{
				// For a folder, each content id the service returns for that folder gets its own
				// Update.
				contents = contentService.GetAllContentByFolderId(new FolderId(itemId));
			}

			if (contents != null)
			{
				foreach (ContentId content in contents)
				{
					trigger.Update(content);
				}
			}

			Log.WriteEndMethod();
		}
	}
}

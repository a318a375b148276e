/*
 * Relays content events to the content change trigger. Publish queues an Add and update queues an
 * Update, both for the id and language carried by the ContentData. Deletion is split across two
 * hooks that share the static DeletedContents list. OnBeforeDeleteContent records (id, language)
 * pairs. OnAfterDeleteContent sends a Delete for each pair with the deleted id and then removes
 * them. An after-delete with no recorded pairs sends nothing.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using Jallavik.Cms.Find.Messages;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindContentStrategy : ContentStrategy
	{
		private ContentChangeTrigger trigger;
		private IJallavikContentRepository contentRepository;
		public static List<ContentData> DeletedContents = new List<ContentData>();

		public FindContentStrategy() : this(null, null)
		{
		}

		/// <summary>
		/// Either argument may be null, and the matching ApplicationServices instance is used in
		/// its place.
		/// </summary>
		public FindContentStrategy(ContentChangeTrigger trigger, IJallavikContentRepository contentRepository)
		{
			this.trigger = trigger ?? ApplicationServices.ContentChangeTrigger;
			this.contentRepository = contentRepository ?? ApplicationServices.ContentRepository;
		}

		public override void OnAfterPublishContent(ContentData contentData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			trigger.Add(ContentId.Create(contentData.Id.ToString(), contentData.LanguageId));

			Log.WriteEndMethod();
		}

		public override void OnBeforeDeleteContent(long id, CmsEventArgs eventArgs)
		{
			int languageId = eventArgs.RequestInformation.ContentLanguage;
			List<ContentData> contents = new List<ContentData>();
			// Language -1 takes every record the repository returns for the id. Any other value
			// records a single pair built from the request.
			if (languageId == -1)
			{
				contents = contentRepository.Get(id);
			}
			else
			{
				contents.Add(new ContentData {Id = id, LanguageId = languageId});
			}
			lock (DeletedContents)
			{
				foreach (ContentData content in contents)
				{
					// Pairs already recorded are skipped, so a repeated before-hook still yields
					// one Delete per pair.
					if (!DeletedContents.Any(x => x.Id == content.Id && x.LanguageId == content.LanguageId))
					{
						DeletedContents.Add(new ContentData {Id = content.Id, LanguageId = content.LanguageId});
					}
				}
			}
		}

		public override void OnAfterDeleteContent(long id, CmsEventArgs eventArgs)
		{
			lock (DeletedContents)
			{
				// Example: recorded pairs (42, 2) and (42, 3) give two Deletes, "42"/2 and "42"/3,
				// and then both are removed. The removal waits until after the loop because Where
				// enumerates the list lazily.
				foreach (ContentData content in DeletedContents.Where(x => x.Id == id))
				{
					Log.WriteStartMethod();

					trigger.Delete(ContentId.Create(content.Id.ToString(), content.LanguageId));

					Log.WriteEndMethod();
				}
				DeletedContents.RemoveAll(x => x.Id == id);
			}
		}

		public override void OnAfterUpdateContent(ContentData contentData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			trigger.Update(ContentId.Create(contentData.Id.ToString(), contentData.LanguageId));

			Log.WriteEndMethod();
		}
	}
}

/*
 * Maps library item events onto the content change trigger. Add and Update use the item's
 * ContentId and the request's OriginalLanguageId. Deletion goes through the static DeletedContents
 * list. OnBeforeDelete looks up the content behind the library id and records its id and language,
 * tagged with the library id as text. OnAfterDelete matches entries on that library id, sends a
 * Delete for each match and removes them.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using Jallavik.Cms.Find.Messages;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindLibraryStrategy : LibraryStrategy
	{
		private ContentChangeTrigger trigger;
		private IJallavikContentRepository contentRepository;
		/// <summary>
		/// Entries are matched by LibraryId, not by content Id, because the after-delete hook
		/// receives only the library id.
		/// </summary>
		public static List<LibraryContentData> DeletedContents = new List<LibraryContentData>();

		public FindLibraryStrategy() :
			this(null, null)
		{
		}

		public FindLibraryStrategy(ContentChangeTrigger trigger, IJallavikContentRepository contentRepository)
		{
			this.trigger = trigger ?? ApplicationServices.ContentChangeTrigger;
			this.contentRepository = contentRepository ?? ApplicationServices.ContentRepository;
		}

		public override void OnAfterUpdate(LibraryData libraryData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			this.trigger.Update(ContentId.Create(libraryData.ContentId.ToString(), eventArgs.RequestInformation.OriginalLanguageId));

			Log.WriteEndMethod();
		}

		public override void OnAfterAdd(LibraryData libraryData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			trigger.Add(ContentId.Create(libraryData.ContentId.ToString(), eventArgs.RequestInformation.OriginalLanguageId));

			Log.WriteEndMethod();
		}

		public override void OnBeforeDelete(long id, CmsEventArgs eventArgs)
		{
			// Only the first returned item is recorded. An empty lookup stores nothing, so the
			// later delete sends nothing.
			List<ContentData> libraryContents = contentRepository.GetLibraryItemsByIds(new List<long> {id}).ToList();
			if (libraryContents.Any())
			{
				ContentData content = libraryContents.First();
				lock (DeletedContents)
				{
					// An entry is skipped when its content id, language and library id all match
					// one already stored.
					if (!DeletedContents.Any(x => x.Id == content.Id && x.LanguageId == content.LanguageId && x.LibraryId == id.ToString()))
					{
						DeletedContents.Add(new LibraryContentData {Id = content.Id, LanguageId = content.LanguageId, LibraryId = id.ToString()});
					}
				}
			}
		}

		public override void OnAfterDelete(long id, CmsEventArgs eventArgs)
		{
			lock (DeletedContents)
			{
				// Example: a before-delete for library 7 whose content is 300 in language 2 stores
				// (300, 2, "7"). OnAfterDelete(7) then sends a Delete for "300"/2 and removes that
				// entry.
				foreach (LibraryContentData content in DeletedContents.Where(x => x.LibraryId == id.ToString()))
				{
					Log.WriteStartMethod();

					trigger.Delete(ContentId.Create(content.Id.ToString(), content.LanguageId));

					Log.WriteEndMethod();
				}
				DeletedContents.RemoveAll(x => x.LibraryId == id.ToString());
			}
		}
	}
}

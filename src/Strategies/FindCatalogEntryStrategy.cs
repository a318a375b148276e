/*
 * Relays catalog entry events to the content change trigger. Publishing queues an Add for the
 * entry in the request's language. Deletion takes two steps that share the static DeletedContents
 * list: OnBeforeDelete records (id, language) pairs, then OnAfterDelete sends a Delete for each
 * pair with that id and drops them. A delete is reported only when both hooks run, in that order.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Extensibility.Commerce;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find.Strategies
{
    public class FindCatalogEntryStrategy : CatalogEntryStrategy
    {
		private ContentChangeTrigger trigger;
		private IJallavikContentRepository contentRepository;
		/// <summary>
		/// Every instance of the class shares this list, and each access locks the list itself. It
		/// holds at most one entry per (Id, LanguageId) pair.
		/// </summary>
		public static List<ContentData> DeletedContents = new List<ContentData>();

		public FindCatalogEntryStrategy() : this(null, null)
		{
		}

		public FindCatalogEntryStrategy(ContentChangeTrigger trigger, IJallavikContentRepository contentRepository)
		{
			this.trigger = trigger ?? ApplicationServices.ContentChangeTrigger;
			this.contentRepository = contentRepository ?? ApplicationServices.ContentRepository;
		}

		public override void OnAfterPublish(long entryId, CmsEventArgs args)
		{
			Log.WriteStartMethod();
			
			// The language comes from the request, not from the entry itself.
			trigger.Add(ContentId.Create(entryId.ToString(), args.RequestInformation.ContentLanguage));
			
			Log.WriteEndMethod();
		}

		public override void OnBeforeDelete(long entryId, CmsEventArgs args)
		{
			int languageId = args.RequestInformation.ContentLanguage;
			List<ContentData> contents = new List<ContentData>();
			// With language -1, the pairs come from the records the repository returns for the id.
			// Any other value records just that one pair.
			if (languageId == -1)
			{
				contents = contentRepository.Get(entryId);
			}
			else
			{
				contents.Add(new ContentData { Id = entryId, LanguageId = languageId });
			}
			lock (DeletedContents)
			{
				foreach (ContentData content in contents)
				{
					if (!DeletedContents.Any(x => x.Id == content.Id && x.LanguageId == content.LanguageId))
					{
						DeletedContents.Add(new ContentData { Id = content.Id, LanguageId = content.LanguageId });
					}
				}
			}
		}

		public override void OnAfterDelete(long entryId, CmsEventArgs args)
		{
			lock (DeletedContents)
			{
				// Where reads the list lazily, so entries are removed only after the loop.
				// Removing them inside it would break the enumeration.
				foreach (ContentData content in DeletedContents.Where(x => x.Id == entryId))
				{
					Log.WriteStartMethod();

					trigger.Delete(ContentId.Create(content.Id.ToString(), content.LanguageId));

					Log.WriteEndMethod();
				}
				DeletedContents.RemoveAll(x => x.Id == entryId);
			}
		}
	}
}

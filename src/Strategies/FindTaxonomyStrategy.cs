/*
 * Turns taxonomy events into index notifications across three triggers. Taxonomy add, update,
 * delete and copy go to the taxonomy trigger, with discussion-board taxonomies left out of add and
 * update. Item assignments and removals carry comma-separated id lists. Sync requests update each
 * listed folder. Ordinary requests are routed by item type, to content updates for library-like
 * items and to folder updates for blogs, catalogs and forums. Removal and assignment send
 * identical notifications.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using System.Collections.Generic;
using Jallavik.Cms.Find.Messages;
using System;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindTaxonomyStrategy : TaxonomyStrategy
	{
		private readonly ContentChangeTrigger contentTrigger;
		private readonly FolderChangeTrigger folderTrigger;
		private readonly TaxonomyChangeTrigger taxonomyTrigger;

		public FindTaxonomyStrategy()
		{
			this.contentTrigger = ApplicationServices.ContentChangeTrigger;
			this.folderTrigger = ApplicationServices.FolderChangeTrigger;
			this.taxonomyTrigger = ApplicationServices.TaxonomyChangeTrigger;
		}

		public override void OnAfterAdd(TaxonomyData taxonomyData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();
			// Null data or a discussion-board taxonomy sends nothing.
			if (taxonomyData != null && taxonomyData.TaxonomyType != EkEnumeration.TaxonomyType.DiscussionBoard)
			{
				taxonomyTrigger.Add(new TaxonomyId(taxonomyData.Id));
			}
			Log.WriteEndMethod();
		}

		public override void OnAfterUpdate(TaxonomyData taxonomyData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();
			if (taxonomyData != null && taxonomyData.TaxonomyType != EkEnumeration.TaxonomyType.DiscussionBoard)
			{
				taxonomyTrigger.Update(new TaxonomyId(taxonomyData.Id));
			}
			Log.WriteEndMethod();
		}

		public override void OnAfterDelete(long id, int languageId, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			// Delete has no type check and is sent for any id.
			taxonomyTrigger.Delete(new TaxonomyId(id));

			Log.WriteEndMethod();
		}

		public override void OnAfterCopy(long sourceId, long newId, int languageId, bool deleteSource, CmsEventArgs eventArgs)
		{
			// A copy that deletes its source is reported as a Delete of the source followed by an
			// Add of the new id.
			if (deleteSource)
			{
				taxonomyTrigger.Delete(new TaxonomyId(sourceId));
			}

			taxonomyTrigger.Add(new TaxonomyId(newId));
		}

		public override void OnAfterAssignItem(TaxonomyRequest request, CmsEventArgs eventArgs)
		{
			// The request's language is passed on but used only for library-type items.
			this.OnAfterAssignItem(request.TaxonomyItemType, request.TaxonomyLanguage, GetIdList(request.TaxonomyIdList));
		}

		public override void OnAfterAssignItem(TaxonomySyncRequest request, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			// Each id in SyncIdList is treated as a folder id, whatever the item type.
			if (request.TaxonomyType != EkEnumeration.TaxonomyType.DiscussionBoard)
			{
				foreach (long id in GetIdList(request.SyncIdList))
				{
					folderTrigger.Update(new FolderId(id));
				}
			}
			
			Log.WriteEndMethod();
		}

		public override void OnAfterRemoveItem(TaxonomyRequest request, CmsEventArgs eventArgs)
		{
			// Removal also goes through the assignment helper, so it sends the same Update for
			// each item.
			this.OnAfterAssignItem(request.TaxonomyItemType, request.TaxonomyLanguage, GetIdList(request.TaxonomyIdList));
		}

		public override void OnAfterRemoveItem(TaxonomySyncRequest request, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();
			if (request.TaxonomyType != EkEnumeration.TaxonomyType.DiscussionBoard)
			{
				foreach (long id in GetIdList(request.SyncIdList))
				{
					folderTrigger.Update(new FolderId(id));
				}
			}
			Log.WriteEndMethod();
		}

		private void OnAfterAssignItem(EkEnumeration.TaxonomyItemType itemType, int languageId, List<long> ids)
		{
			foreach (var id in ids)
			{
				// Item types not listed here fall through the switch and send nothing.
				switch (itemType)
				{
					case EkEnumeration.TaxonomyItemType.Library:
					case EkEnumeration.TaxonomyItemType.LibraryImage:
					case EkEnumeration.TaxonomyItemType.LibraryMedia:
					case EkEnumeration.TaxonomyItemType.LibraryZip:
					case EkEnumeration.TaxonomyItemType.LibraryDocument:
					case EkEnumeration.TaxonomyItemType.Package:
						// Example: ids "5,9" with LibraryImage and language 2 queue Updates for
						// content "5"/2 and "9"/2.
						contentTrigger.Update(ContentId.Create(id.ToString(), languageId));
						break;
					case EkEnumeration.TaxonomyItemType.Blog:
					case EkEnumeration.TaxonomyItemType.Catalog:
					case EkEnumeration.TaxonomyItemType.Forum:
						// Blog, catalog and forum ids are treated as folder ids, and no language
						// is passed.
						folderTrigger.Update(new FolderId(id));
						break;
				}
			}
		}

		/// <summary>
		/// Parses a comma-separated id string. "12,,34" gives [12, 34] because empty entries are
		/// dropped. Null or empty input gives an empty list. A non-numeric entry makes long.Parse
		/// throw FormatException, and a value too large for long throws OverflowException.
		/// </summary>
		private static List<long> GetIdList(string idList)
		{
		    List<long> returnIdList;
		    if (!String.IsNullOrEmpty(idList))
		    {
		        List<string> stringIds = new List<string>(idList.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries));
		        returnIdList = stringIds.ConvertAll(idString => long.Parse(idString));
		    }
		    else
		    {
		        returnIdList = new List<long>();
		    }
		    return returnIdList;
		}
	}
}

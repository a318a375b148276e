/*
 * Drives re-indexing through the index, folder and content triggers. IndexAll clears the index and
 * the content-complete history, then queues folder 0. IncrementalCrawl lists all content under
 * folder 0 and asks the update-history repository which of those items need work. It then records
 * the total item count and turns each item's stored status into an add or an update on the content
 * trigger.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Triggers;

namespace Jallavik.Cms.Find.Services
{
	public interface IIndexingService
	{
		void IndexAll();
	}

	public class IndexingService : IIndexingService
	{
		private readonly IndexChangeTrigger indexTrigger;
		private readonly FolderChangeTrigger folderTrigger;
		private readonly ContentChangeTrigger contentTrigger;
		private readonly IJallavikContentUpdateHistoryRepository contentUpdateHistoryRepository;
		private readonly IJallavikCrawlHistoryRepository crawlHistoryRepository;
		public readonly IContentService contentService;

		public IndexingService(
			IndexChangeTrigger indexTrigger,
			FolderChangeTrigger folderTrigger,
			ContentChangeTrigger contentTrigger,
			IJallavikContentUpdateHistoryRepository contentUpdateHistoryRepository,
			IContentService contentService,
			IJallavikCrawlHistoryRepository crawlHistoryRepository)
		{
			this.indexTrigger = indexTrigger;
			this.folderTrigger = folderTrigger;
			this.contentTrigger = contentTrigger;
			this.contentUpdateHistoryRepository = contentUpdateHistoryRepository;
			this.contentService = contentService;
			this.crawlHistoryRepository = crawlHistoryRepository;
		}

		/// <summary>
		/// Removes all content from the index and starts a new re-indexing job.
		/// </summary>
		public void IndexAll()
		{
			// The index and the completion history are both cleared before folder 0 is queued, so
			// the queued job starts with both emptied.
			indexTrigger.RemoveAll();
			contentUpdateHistoryRepository.RemoveAllContentComplete();
			folderTrigger.Add(new FolderId(0));
		}

		/// <summary>
		/// Queries the history repository for all content that needs to be incrementally re-indexed
		/// and fires off index tasks for those items.
		/// </summary>
		public void IncrementalCrawl()
		{
			var allContent = contentService.GetAllContentByFolderId(new FolderId(0));
			var itemsToUpdate = contentUpdateHistoryRepository.GetContentToIndex(allContent);

			// The saved count is the number of all content found under folder 0, not the number of
			// items to update.
			crawlHistoryRepository.Save(allContent.Count);

			foreach (var updateStatus in itemsToUpdate)
			{
				ContentUpdateHistoryRepository.ContentStatus parsedStatus;
				// Enum.TryParse accepts a member name or a numeric string. Any other status is
				// treated as new content, and the item is added.
				if (!System.Enum.TryParse(updateStatus.Status, out parsedStatus))
				{
					contentTrigger.Add(new ContentId(updateStatus.ContentId.ToString(), updateStatus.LanguageId));
					continue;
				}

				// Statuses that parse to a value other than Published or AddedToIndex queue
				// nothing.
				switch (parsedStatus)
				{
					case ContentUpdateHistoryRepository.ContentStatus.Published:
						contentTrigger.Update(new ContentId(updateStatus.ContentId.ToString(), updateStatus.LanguageId));
						break;

					case ContentUpdateHistoryRepository.ContentStatus.AddedToIndex:
						contentTrigger.Add(new ContentId(updateStatus.ContentId.ToString(), updateStatus.LanguageId));
						break;
				}
			}
		}
	}
}

/*
 * Reacts to folder messages by pushing each content id of the folder through the content change
 * trigger. For updated, moved and deleted folders, the folder's content ids are fetched once. A
 * folder crawler then uses that prefetched list as its content source, and its handler calls
 * Update or Delete on the trigger for each id. Added folders do the same with Add; for folder id 0
 * they first save the content count as crawl history. A copied folder is not crawled here; its
 * destination is only passed to the folder trigger as an add.
 */
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;
using System.Linq;

namespace Jallavik.Cms.Find.Handlers
{
    public class FolderModificationHandler : IMessageHandler<FolderUpdatedMessage>, IMessageHandler<FolderAddedMessage>, IMessageHandler<FolderDeletedMessage>, IMessageHandler<FolderMovedMessage>, IMessageHandler<FolderCopiedMessage>
    {
        private readonly ContentChangeTrigger contentTrigger;
        private readonly FolderChangeTrigger folderTrigger;
        private readonly IContentService contentService;
        private readonly IJallavikCrawlHistoryRepository crawlHistoryRepository;
        private readonly ILogger logger;

        public FolderModificationHandler(
            ContentChangeTrigger contentTrigger,
            FolderChangeTrigger folderTrigger,
            IContentService contentService,
            IJallavikCrawlHistoryRepository crawlHistoryRepository,
            ILogger logger = null)
        {
            this.contentTrigger = contentTrigger;
            this.folderTrigger = folderTrigger;
            this.contentService = contentService;
            this.crawlHistoryRepository = crawlHistoryRepository;
            this.logger = logger ?? new NullLogger();
        }

        public void Handle(FolderUpdatedMessage message)
        {
            logger.Information(nameof(FolderModificationHandler), nameof(Handle), "FolderUpdatedMessage: ID " + message.Folder);

            // A new crawler is built for each message, so no crawl state carries over between
            // messages.
            var crawler = new CmsFolderCrawler();
            var contents = contentService.GetAllContentByFolderId(message.Folder);

            crawler.Crawl(message.Folder).TraverseContentWith(
                folderId =>
                {
                    // The folder id the crawler passes in is ignored: whichever folder it asks
                    // about, the list fetched for message.Folder is returned.
                    return contents;
                })
                .LogWith(logger)
                .HandleContent(
                    content =>
                    {
                        contentTrigger.Update(content);
                    }).Start();
        }

        public void Handle(FolderCopiedMessage message)
        {
            logger.Information(nameof(FolderModificationHandler), nameof(Handle), $"FolderCopiedMessage: SourceID {message.SourceFolder} DestinationID: {message.DestinationFolder}");
            // Only the destination is acted on; nothing is done with the source folder.
            folderTrigger.Add(message.DestinationFolder);
        }

        public void Handle(FolderAddedMessage message)
        {
            logger.Information(nameof(FolderModificationHandler), nameof(Handle), "FolderAddedMessage: ID " + message.Folder);

            var crawler = new CmsFolderCrawler();
            var contents = contentService.GetAllContentByFolderId(message.Folder);

            // A crawl history entry is saved only for folder id 0. It holds the count of ids
            // fetched above and is saved before any content is added.
            if (message.Folder.Id == 0)
            {
                crawlHistoryRepository.Save(contents.Count);
            }

            crawler.Crawl(message.Folder).TraverseContentWith(
                folderId =>
                {
                    return contents;
                })
                .LogWith(logger)
                .HandleContent(
                    content =>
                    {
                        contentTrigger.Add(content);
                    }).Start();
        }

        public void Handle(FolderMovedMessage message)
        {
            logger.Information(nameof(FolderModificationHandler), nameof(Handle), "FolderMovedMessage: ID " + message.Folder);

            var crawler = new CmsFolderCrawler();
            var contents = contentService.GetAllContentByFolderId(message.Folder);

            crawler.Crawl(message.Folder).TraverseContentWith(
                folderId =>
                {
                    return contents;
                })
                .LogWith(logger)
                .HandleContent(
                    content =>
                    {
                        // A move is handled like an update: each content id is sent through Update
                        // again.
                        contentTrigger.Update(content);
                    }).Start();
        }

        public void Handle(FolderDeletedMessage message)
        {
            logger.Information(nameof(FolderModificationHandler), nameof(Handle), "FolderDeletedMessage: ID " + message.Folder);

            var crawler = new CmsFolderCrawler();
            var contents = contentService.GetAllContentByFolderId(message.Folder);

            crawler.Crawl(message.Folder).TraverseContentWith(
                folderId =>
                {
                    return contents;
                })
                .LogWith(logger)
                .HandleContent(
                    content =>
                    {
                        // Removal goes one content id at a time.
                        contentTrigger.Delete(content);
                    }).Start();
        }
    }
}

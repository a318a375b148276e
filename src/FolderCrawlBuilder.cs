using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using System;
using System.Collections.Generic;

namespace Jallavik.Cms.Find
{
    /// <summary>
    /// Configures and runs one level of a folder crawl. Fluent setters store a starting folder, the
    /// functions that list a folder's content and its child folders, the callbacks for each, and a
    /// logger. Start lists the starting folder's own content first, then its direct child folders.
    /// Every item is logged before its callback runs. Nothing here recurses: going deeper is left
    /// to the folder callback.
    /// </summary>
    public class FolderCrawlBuilder
    {
        private Action<ContentId> contentCallback;
        private Action<FolderId> folderCallback;
        private Func<FolderId, IEnumerable<ContentId>> getContentByFolder;
        private Func<FolderId, IEnumerable<FolderId>> getChildFolders;
        private FolderId startingPoint;
        /// <summary>
        /// Defaults to a NullLogger. Passing null to LogWith makes every later Invoke throw.
        /// </summary>
        public ILogger logger;

        public FolderCrawlBuilder()
        {
            this.logger = new NullLogger();
        }

        public FolderCrawlBuilder TraverseContentWith(Func<FolderId, IEnumerable<ContentId>> getContentByFolder)
        {
            this.getContentByFolder = getContentByFolder;
            return this;
        }

        public FolderCrawlBuilder TraverseFoldersWith(Func<FolderId, IEnumerable<FolderId>> getChildFolders)
        {
            this.getChildFolders = getChildFolders;
            return this;
        }

        public FolderCrawlBuilder LogWith(ILogger logger)
        {
            this.logger = logger;
            return this;
        }

        public FolderCrawlBuilder HandleContent(Action<ContentId> contentCallback)
        {
            this.contentCallback = contentCallback;
            return this;
        }

        public FolderCrawlBuilder HandleFolder(Action<FolderId> folderCallback)
        {
            this.folderCallback = folderCallback;
            return this;
        }

        public FolderCrawlBuilder StartAt(FolderId identifier)
        {
            this.startingPoint = identifier;
            return this;
        }

        /// <summary>
        /// The content phase runs only if a content callback is set, and the folder phase only if a
        /// folder callback is set. Each phase also needs its traversal function, or calling it
        /// throws. All content handlers finish before any folder handler runs.
        /// </summary>
        public void Start()
        {
            if (contentCallback != null)
            {
                foreach (var contentItem in this.getContentByFolder(this.startingPoint))
                {
                    Invoke(contentItem);
                }
            }

            if (folderCallback != null)
            {
                foreach (var childFolder in this.getChildFolders(this.startingPoint))
                {
                    Invoke(childFolder);
                }
            }
        }

        void Invoke(ContentId content)
        {
            logger.Information("FolderCrawlBuilder", "Invoke", "Content: " + content);
            this.contentCallback(content);
        }

        void Invoke(FolderId folder)
        {
            logger.Information("FolderCrawlBuilder", "Invoke", "Folder: " + folder);
            this.folderCallback(folder);
        }
    }
}

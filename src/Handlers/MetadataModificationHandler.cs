/*
 * Turns metadata changes into a full reindex. A delete or update empties the index through the
 * index trigger, then asks the folder trigger to update folder id 0. Added metadata is ignored.
 */
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Handlers
{
    public class MetadataModificationHandler : IMessageHandler<MetadataUpdatedMessage>, IMessageHandler<MetadataAddedMessage>, IMessageHandler<MetadataDeletedMessage>
    {
        private IndexChangeTrigger indexChangeTrigger;
        private FolderChangeTrigger folderChangeTrigger;
        private ILogger logger;

        public MetadataModificationHandler(IndexChangeTrigger indexTrigger, FolderChangeTrigger folderTrigger, ILogger logger = null)
        {
            this.logger = logger ?? new NullLogger();
            this.indexChangeTrigger = indexTrigger;
            this.folderChangeTrigger = folderTrigger;
        }

        /// <summary>
        /// New metadata starts no reindex; the message is accepted and dropped.
        /// </summary>
        public void Handle(MetadataAddedMessage message)
        {
        }

        public void Handle(MetadataDeletedMessage message)
        {
            logger.Information(nameof(MetadataModificationHandler), nameof(Handle), $"MetadataDeletedMessage: ID: {message.Metadata.Id}");
            IndexAll();
        }

        public void Handle(MetadataUpdatedMessage message)
        {
            logger.Information(nameof(MetadataModificationHandler), nameof(Handle), $"MetadataUpdatedMessage: ID: {message.Metadata.Id}");
            IndexAll();
        }

        private void IndexAll()
        {
            // The index is emptied before the folder update is requested, so the rebuild starts
            // from no documents.
            indexChangeTrigger.RemoveAll();
            folderChangeTrigger.Update(new FolderId(0));
        }
    }
}

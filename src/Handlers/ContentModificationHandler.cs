/*
 * Keeps the search index in step with content added, updated and deleted messages. For adds and
 * updates, the content is looked up directly and then as library content, and it goes through the
 * content processor only when it is flagged searchable. Otherwise, and for deletes, a remove
 * message for the content's document is emitted. After a successful index or removal, the update
 * history repository records the work as complete. Exceptions inside indexing and removal are
 * logged and not rethrown.
 */
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Processors;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;
using System;

namespace Jallavik.Cms.Find.Handlers
{
    public class ContentModificationHandler : IMessageHandler<ContentAddedMessage>, IMessageHandler<ContentUpdatedMessage>, IMessageHandler<ContentDeletedMessage>
    {
        private readonly IJallavikContentRepository contentRepository;
        private readonly IJallavikContentUpdateHistoryRepository contentUpdateRepository;
        private readonly IMessageEmitter indexingEmitter;
        private readonly IContentProcessor contentProcessor;
        private readonly ILogger logger;
        private readonly IndexMessageFactory messageFactory;
        private ContentChangeTrigger contentChangeTrigger;

        public ContentModificationHandler(
            ContentChangeTrigger contentChangeTrigger,
            IJallavikContentRepository contentRepository,
            IJallavikContentUpdateHistoryRepository contentUpdateRepository,
            IMessageEmitter indexingEmitter,
            IContentProcessor contentProcessor,
            ILogger logger = null)
        {
            this.contentChangeTrigger = contentChangeTrigger;
            this.contentRepository = contentRepository;
            this.contentUpdateRepository = contentUpdateRepository;
            this.indexingEmitter = indexingEmitter;
            this.contentProcessor = contentProcessor;
            this.logger = logger ?? new NullLogger();
            // The index message factory is created here rather than injected, and only its
            // RemoveMessage is used.
            this.messageFactory = new IndexMessageFactory();
        }

        public void Handle(ContentAddedMessage message)
        {
            logger.Information(nameof(ContentModificationHandler), nameof(Handle), $"ContentAddedMessage: ID {message.Content}");
            Index(message, true);
        }

        public void Handle(ContentUpdatedMessage message)
        {
            logger.Information(nameof(ContentModificationHandler), nameof(Handle), $"ContentUpdatedMessage: ID {message.Content}");
            Index(message, false);
        }

        public void Handle(ContentDeletedMessage message)
        {
            logger.Information(nameof(ContentModificationHandler), nameof(Handle), $"ContentDeletedMessage: ID {message.Content}");
            Remove(message.Content);
        }

        private void Index(ContentMessage message, bool isAddNew)
        {
            try
            {
                var content = contentRepository.Get(message.Content);
                // A null from the direct lookup falls back to a library lookup by the id string
                // and the language.
                if (content == null)
                {
                    content = contentRepository
                        .GetLibraryContentByContentId(message.Content.Id, message.Content.Language);
                }

                if (content != null)
                {
                    // A null IsSearchable counts as not searchable, so such content is removed
                    // from the index rather than processed.
                    if (content.IsSearchable.HasValue && content.IsSearchable.Value)
                    {
                        contentProcessor.Process(content);
                        // Completion is recorded only if Process returns without throwing; an
                        // exception skips this and lands in the catch below.
                        contentUpdateRepository.IndexComplete(message.Content);
                    }
                    else
                    {
                        Remove(message.Content);
                    }
                }
                else
                {
                    // Content that can no longer be found is removed, so its document does not
                    // stay in the index.
                    Remove(message.Content);
                    logger.Information(
                        nameof(ContentModificationHandler),
                        nameof(Index),
                        $"Null Content: ID: {message.Content}");
                }
            }
            catch (Exception e)
            {
                logger.Error(nameof(ContentModificationHandler), nameof(Index), $"Exception thrown: ID: {message.Content}");
                logger.Error(e);
            }
        }

        private void Remove(ContentId content)
        {
            try
            {
                // The document is addressed by the string form of the ContentId.
                var documentReference = new DocumentReference()
                {
                    Id = content.ToString()
                };

                indexingEmitter.Emit(messageFactory.RemoveMessage(documentReference));
                // Delete completion is recorded only after the emit succeeds; if Emit throws, the
                // history is left untouched.
                contentUpdateRepository.DeleteComplete(content);
            }
            catch (Exception e)
            {
                logger.Error(nameof(ContentModificationHandler), nameof(Remove), $"Exception thrown: ID: {content}");
                logger.Error(e);
            }
        }
    }
}

/*
 * Applies indexing messages to a document repository: it stores a document, removes one, or
 * removes everything older than a point in time. Each handler catches Find service exceptions and
 * logs them with the message's id or time, so a failed call does not propagate to the messaging
 * layer. Removal cascades. Before deleting a document, the handler reads its stored Reference and
 * emits a new remove message for it. Each linked document is therefore handled as a separate
 * message.
 */
using System;
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Indexing
{
	public class DefaultIndexingHandler :
		IMessageHandler<IndexMessage>,
		IMessageHandler<RemoveMessage>,
		IMessageHandler<RemoveAllMessage>
	{
		private readonly IDocumentRepository documentRepository;
		private readonly ILogger logger;
		private readonly IMessageEmitter indexingEmitter;
		private readonly IndexMessageFactory messageFactory;

		public DefaultIndexingHandler(
			ILogger logger,
			IDocumentRepository documentRepository,
			IMessageEmitter indexingEmitter)
		{
			messageFactory = new IndexMessageFactory();
			this.logger = logger;
			this.documentRepository = documentRepository;
			this.indexingEmitter = indexingEmitter;
		}

		public void Handle(IndexMessage message)
		{
			try
			{
				Index(message);
			}
			catch (EPiServer.Find.ServiceException e)
			{
				logger.Error(nameof(DefaultIndexingHandler), nameof(Handle),
					"Index exception: " + message.Id);
				logger.Error(e);
			}
		}

		public void Handle(RemoveMessage message)
		{
			try
			{
				// Children are looked up before deletion because the stored document and its
				// Reference can no longer be fetched once deleted.
				RemoveChildren(message.Document);
				Remove(message.Document);
			}
			catch (EPiServer.Find.ServiceException e)
			{
				logger.Error(nameof(DefaultIndexingHandler), nameof(Handle),
					"Remove exception: " + message.Document.Id);
				logger.Error(e);
			}
		}

		public void Handle(RemoveAllMessage message)
		{
			try
			{
				// Uses the message's own time as the cutoff, so documents indexed after the
				// request was created are kept.
				documentRepository.DeleteAll(message.MessageTime);
			}
			catch (EPiServer.Find.ServiceException e)
			{
				logger.Error(nameof(DefaultIndexingHandler), nameof(Handle),
					"RemoveAllMessage exception: " + message.MessageTime);
				logger.Error(e);
			}
		}

		private void Index(IndexMessage message)
		{
			// A false Ok result is only logged as an error, not retried or thrown.
			bool didIndex = documentRepository.Index(message.Document, message.Id.ToString());

			if (didIndex)
			{
				logger.Information(nameof(DefaultIndexingHandler), nameof(Index),
					"Succeeded: " + message.Id);
			}
			else
			{
				logger.Error(nameof(DefaultIndexingHandler), nameof(Index),
					"Failed: " + message.Id);
			}
		}

		private void RemoveChildren(DocumentReference parentDocumentReference)
		{
			var parentDocument = documentRepository.Get<IHaveReferences>(parentDocumentReference.Id);

			if (HasChild(parentDocument))
			{
				// Emits a message for the referenced document instead of recursing.
				indexingEmitter.Emit(messageFactory.RemoveMessage(parentDocument.Reference));
			}
		}

		private void Remove(DocumentReference document)
		{
			bool didDelete = documentRepository.Delete(document.Id);

			if (didDelete)
			{
				logger.Information(nameof(DefaultIndexingHandler), nameof(Remove),
					"Succeeded: " + document.Id);
			}
			else
			{
				logger.Error(nameof(DefaultIndexingHandler), nameof(Remove),
					"Failed: " + document.Id);
			}
		}

		private bool HasChild(IHaveReferences document)
		{
			// A document that was not found (null) and one without a Reference both give false.
			return document?.Reference != null;
		}
	}
}

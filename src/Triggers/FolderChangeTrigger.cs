/*
 * Turns folder add, update, copy, move and delete events into messages built by the folder message
 * factory. Each message is emitted immediately through the emitter. Every method is virtual, so a
 * subclass can wrap or defer emission.
 */
using Jallavik.Cms;
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Messages;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Triggers {
    public class FolderChangeTrigger {
        private readonly IMessageEmitter messageEmitter;
        private readonly IFolderMessageFactory messageFactory;

        public FolderChangeTrigger(IMessageEmitter messageEmitter, IFolderMessageFactory messageFactory) {
            this.messageFactory = messageFactory;
            this.messageEmitter = messageEmitter;
        }

        public virtual void Add(FolderId identifier) {
            this.messageEmitter.Emit(this.messageFactory.FolderAddedMessage(identifier));
        }

        public virtual void Update(FolderId identifier) {
            this.messageEmitter.Emit(this.messageFactory.FolderUpdatedMessage(identifier));
        }

        /// <summary>
        /// Copy is the only method here taking two identifiers; it passes both the source and the
        /// destination folder to the factory.
        /// </summary>
        public virtual void Copy(FolderId sourceIdentifier, FolderId destinationIdentifier) {
            this.messageEmitter.Emit(this.messageFactory.FolderCopiedMessage(sourceIdentifier, destinationIdentifier));
        }

        /// <summary>
        /// Move passes only the moved folder's identifier, so the new location is not part of this
        /// call.
        /// </summary>
        public virtual void Move(FolderId identifier) {
            this.messageEmitter.Emit(this.messageFactory.FolderMovedMessage(identifier));
        }

        public virtual void Delete(FolderId identifier) {
            this.messageEmitter.Emit(this.messageFactory.FolderDeletedMessage(identifier));
        }
    }
}

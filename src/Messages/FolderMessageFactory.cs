/*
 * Creates folder messages from FolderId values, one new message per call. The copied message is
 * the only one that takes two identifiers, the source folder first and then the destination; the
 * others wrap a single folder id.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderMessageFactory : IFolderMessageFactory
    {
        public FolderAddedMessage FolderAddedMessage(FolderId identifier)
        {
            return new FolderAddedMessage { Folder = identifier };
        }

        public FolderUpdatedMessage FolderUpdatedMessage(FolderId identifier)
        {
            return new FolderUpdatedMessage { Folder = identifier };
        }

        public FolderCopiedMessage FolderCopiedMessage(FolderId sourceIdentifier, FolderId destinationIdentifier)
        {
            return new FolderCopiedMessage { SourceFolder = sourceIdentifier, DestinationFolder = destinationIdentifier };
        }

        public FolderMovedMessage FolderMovedMessage(FolderId identifier)
        {
            return new FolderMovedMessage { Folder = identifier };
        }

        public FolderDeletedMessage FolderDeletedMessage(FolderId identifier)
        {
            return new FolderDeletedMessage { Folder = identifier };
        }
    }
}

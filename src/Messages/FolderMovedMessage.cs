/*
 * Message carrying the id of a moved folder.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderMovedMessage
    {
        public FolderId Folder { get; set; }
    }
}

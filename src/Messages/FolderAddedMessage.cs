/*
 * Message carrying the id of an added folder.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderAddedMessage
    {
        public FolderId Folder { get; set; }
    }
}

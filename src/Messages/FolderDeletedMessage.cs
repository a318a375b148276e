/*
 * Message carrying the id of a deleted folder.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderDeletedMessage
    {
        public FolderId Folder { get; set; }
    }
}

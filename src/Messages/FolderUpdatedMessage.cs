/*
 * Message carrying the id of an updated folder.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderUpdatedMessage
    {
        public FolderId Folder { get; set; }
    }
}

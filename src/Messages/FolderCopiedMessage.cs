/*
 * Message carrying the source and destination folder ids of a copy.
 */
namespace Jallavik.Cms.Find.Messages
{
    public class FolderCopiedMessage
    {
        public FolderId SourceFolder { get; set; }

        public FolderId DestinationFolder { get; set; }
    }
}

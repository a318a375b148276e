/*
 * Reads a folder's data by id and lists the folders under it.
 */
namespace Jallavik.Cms.Find
{
    using Jallavik.Cms.Find.Messages;
    using System.Collections.Generic;

    public interface IJallavikFolderRepository
    {
        FolderData Get(FolderId id);

        IEnumerable<FolderData> GetChildren(FolderId id);
    }
}

/*
 * Looks up content ids by folder or by numeric content id, each returned as a list.
 */
using Jallavik.Cms.Content;
using Jallavik.Cms.Find.Messages;
using System.Collections.Generic;

namespace Jallavik.Cms.Find
{
    public interface IContentService
    {
        List<ContentId> GetAllContentByFolderId(FolderId folderId);

        List<ContentId> GetContentById(long contentId);
    }
}

/*
 * Reads CMS content data by ContentId, numeric id, folder or category, and library items by id and
 * language, by folder or by a set of ids. The content handler checks lookups for null.
 */
namespace Jallavik.Cms.Find
{
    using Jallavik.Cms.Find.Messages;
    using System.Collections.Generic;

    public interface IJallavikContentRepository
    {
        ContentData Get(ContentId identifier);

        List<ContentData> Get(long contentId);

        IEnumerable<ContentData> GetByFolder(FolderId identifier);

        IEnumerable<ContentData> GetByCategory(TaxonomyId identifier);

        ContentData GetLibraryContentByContentId(string contentId, int languageId);

        IEnumerable<ContentData> GetLibraryByFolder(FolderId identifier);

        IEnumerable<ContentData> GetLibraryItemsByIds(IEnumerable<long> libraryIds);
    }
}

/*
 * Records which content finished indexing or deletion, reports which of the given contents still
 * need indexing, and clears all completion records.
 */
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    using Jallavik.Cms.Find.Messages;
    using System.Collections.Generic;

    public interface IJallavikContentUpdateHistoryRepository
    {
        void IndexComplete(ContentId content);

        void DeleteComplete(ContentId content);

        List<ContentUpdateStatus> GetContentToIndex(List<ContentId> contents);

        void RemoveAllContentComplete();
    }
}

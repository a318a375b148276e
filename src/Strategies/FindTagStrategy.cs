/*
 * Re-indexes content affected by a tag deletion in two steps. OnBeforeDelete gathers the ids of
 * content tagged with it, plus the content ids behind tagged library items. It stores them with
 * the tag's language in the static TagCache under the tag id. OnDelete later reads that entry,
 * queues an Update for each content id and removes the entry. The add, update and tagging hooks
 * are empty, so those events send nothing.
 */
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Extensibility;
using System.Collections.Generic;
using System.Linq;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Find.Strategies
{
    public class FindTagStrategy : TagStrategy
    {
        /// <summary>
        /// Created by the first OnBeforeDelete and read or changed only while TagCacheLock is held.
        /// </summary>
        public static Dictionary<long, TagStrategyCache> TagCache;
        private static readonly object TagCacheLock = new object();

        public FindTagStrategy()
            : base()
        {
        }

        public override void OnAdd(TagData tagData, CmsEventArgs eventArgs)
        {
        }

        public override void OnUpdate(TagData tagData, CmsEventArgs eventArgs)
        {
        }

        public override void OnAfterObjectTagged(TagAssignmentData tagAssignment, CmsEventArgs eventArgs)
        {
        }

        public override void OnAfterObjectTagDeleted(long tagId, long objectId,
            EkEnumeration.CMSObjectTypes objectType, long userId, CmsEventArgs eventArgs)
        {
        }

        public override void OnDelete(long id, CmsEventArgs eventArgs)
        {
            lock (TagCacheLock)
            {
                // Relies on OnBeforeDelete having stored an entry under this same id.
                TagStrategyCache tagCacheData = TagCache[id];
                foreach (long contentId in tagCacheData.ContentIds)
                {
                    // Every content id is updated in the one language stored with the tag,
                    // whatever its own language.
                    ApplicationServices.ContentChangeTrigger.Update(new ContentId(contentId.ToString(), tagCacheData.LanguageId));
                }
                TagCache.Remove(id);
            }
        }

        public override void OnBeforeDelete(long id, CmsEventArgs eventArgs)
        {
            TagData tag = ApplicationServices.TagRepository.GetById(id);
            List<long> contentIds = ApplicationServices.TagRepository.GetObjectRelatedToTag(id,
                Common.EkEnumeration.CMSObjectTypes.Content).ToList();
            // Library items are fetched as a separate object type from plain content.
            IEnumerable<long> libContentIds = ApplicationServices.TagRepository.
                GetObjectRelatedToTag(id, Common.EkEnumeration.CMSObjectTypes.LibraryItem);
            if (libContentIds.Any())
            {
                // Library item ids are mapped to their content ids, so they follow the same Update
                // path as plain content.
                List<long> librariesContentIds = ApplicationServices.ContentRepository.
                    GetLibraryItemsByIds(libContentIds).Select(x => x.Id).ToList();
                contentIds.AddRange(librariesContentIds);
            }
            lock (TagCacheLock)
            {
                if (TagCache == null)
                {
                    TagCache = new Dictionary<long, TagStrategyCache>();
                }
                // Keyed by the id on the fetched tag. A second before-delete for the same tag
                // replaces the earlier entry instead of merging with it.
                TagCache[tag.Id] = new TagStrategyCache
                {
                    LanguageId = tag.LanguageId,
                    ContentIds = contentIds
                };
            }
        }
    }
}

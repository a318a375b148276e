/*
 * Fetches tags and tagged objects through a tag manager obtained from an injected factory on every
 * call.
 */
using System;
using System.Collections.Generic;
using Jallavik.Cms.Community;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Find
{
    public class JallavikFrameworkTagRepository : IJallavikTagRepository
    {
        private readonly Func<ITag> tagManagerFactory;

        public JallavikFrameworkTagRepository(Func<ITag> tagManagerFactory)
        {
            this.tagManagerFactory = tagManagerFactory;
        }
        public IEnumerable<TagData> GetTagsByObjectId(ContentId contentId, EkEnumeration.CMSObjectTypes type)
        {
            // ContentId carries its id as a string, so long.Parse is needed here, and it throws
            // FormatException when the id is not numeric.
            return tagManagerFactory().GetObjectTags(long.Parse(contentId.Id), type, contentId.Language);
        }

        public IEnumerable<long> GetObjectRelatedToTag(long tagId, EkEnumeration.CMSObjectTypes type)
        {
            // Returns the ids of objects of the given type that carry the tag.
            return tagManagerFactory().GetRelatedObjectsByTag(tagId, type);
        }

        public TagData GetById(long tagId)
        {
            return tagManagerFactory().GetTag(tagId);
        }
    }
}

/*
 * Reads the tags on a typed content object, the object ids tied to a tag, and one tag by id.
 */
namespace Jallavik.Cms.Find
{
    using static Jallavik.Cms.Common.EkEnumeration;
    using Jallavik.Cms.Find.Messages;
    using System.Collections.Generic;

    public interface IJallavikTagRepository
    {
        IEnumerable<TagData> GetTagsByObjectId(ContentId id, CMSObjectTypes type);

        IEnumerable<long> GetObjectRelatedToTag(long tagId, CMSObjectTypes type);

        TagData GetById(long tagId);
    }
}

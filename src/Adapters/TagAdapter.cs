/*
 * Maps each tag record to a Tag model, copying its id, text and language id.
 */
using Jallavik.Cms.Find.Models;
using System.Collections.Generic;
using System.Linq;

namespace Jallavik.Cms.Find.Adapters
{
    public class TagAdapter
    {
        public TagAdapter()
        {
        }

        public IEnumerable<Tag> Adapt(IEnumerable<TagData> tagData)
        {
            // Select is lazy, so the Tags are built each time the result is enumerated.
            return tagData.Select(t => new Tag
            {
                Id = t.Id,
                Text = t.Text,
                LanguageId = t.LanguageId
            });
        }
    }
}

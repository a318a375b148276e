/*
 * Id is get-only: only the ContentId constructor sets it, and the parameterless one leaves it at
 * its default.
 */
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find.Models
{
    public partial class ContentUpdateStatus
    {
        public ContentUpdateStatus()
        {
        }

        public ContentUpdateStatus(ContentId id)
        {
            this.Id = id;
        }

        public ContentId Id { get; }
    }
}

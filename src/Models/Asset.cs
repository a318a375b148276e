/*
 * Content item that also carries an Attachment object alongside the inherited fields.
 */
using EPiServer.Find.Framework;

namespace Jallavik.Cms.Find.Models
{
    public class Asset : Content
    {
        public EPiServer.Find.Attachment Attachment { get; set; }
    }
}

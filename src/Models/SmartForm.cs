/*
 * Content subtype that adds a long XmlConfigId value.
 */
namespace Jallavik.Cms.Find.Models
{
    public class SmartForm : Content
    {
        public long XmlConfigId { get; set; }
    }
}

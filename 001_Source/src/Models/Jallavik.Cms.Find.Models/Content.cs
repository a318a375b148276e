using Jallavik.Cms.Find.Mapping;
using Jallavik.MinimumHashGenerator;
using EPiServer.Find;
using System.Xml.Serialization;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Models
{
}

using Jallavik.Cms.Find.Mapping;
using EPiServer.Find;
using System.Xml.Serialization;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Models
{
}

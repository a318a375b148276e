using EPiServer.Find;

namespace Jallavik.Cms.Find.Mapping
{
}

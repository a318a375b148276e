using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find.Mapping
{
}

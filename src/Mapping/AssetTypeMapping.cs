using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Mapping
{
}

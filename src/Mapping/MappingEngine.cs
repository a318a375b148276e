using Jallavik.Cms.Find.Resources;
using EPiServer.Find;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Jallavik.Cms.Find.Mapping
{
}

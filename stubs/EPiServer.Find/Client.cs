// Stand-in for the EPiServer Find client library: configuration, client, HTTP/JSON transport to the Find service stand-in, indexing and deleting.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EPiServer.Find.Api.Querying;
using EPiServer.Find.Api.Querying.Queries;
using EPiServer.Find.ClientConventions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPiServer.Find
{
    public class Configuration : ConfigurationSection
    {
        [ConfigurationProperty("serviceUrl", DefaultValue = "")]
        public string ServiceUrl
        {
            get
            {
                var url = (string)this["serviceUrl"];
                return string.IsNullOrEmpty(url) || url.EndsWith("/") ? url : url + "/";
            }
        }

        [ConfigurationProperty("defaultIndex", DefaultValue = "")]
        public string DefaultIndex => (string)this["defaultIndex"];

        public static Configuration GetConfiguration()
        {
            return ConfigurationManager.GetSection("episerver.find") as Configuration ?? new Configuration();
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    // Sent to the service as the file's bytes in base64, read when the document is serialized.
    [JsonConverter(typeof(AttachmentConverter))]
    public class Attachment
    {
        private readonly Func<Stream> getStream;

        public Attachment(Func<Stream> getStream)
        {
            this.getStream = getStream;
        }

        private class AttachmentConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(Attachment);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                using (var stream = ((Attachment)value).getStream())
                using (var bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    writer.WriteValue(Convert.ToBase64String(bytes.ToArray()));
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var bytes = reader.Value == null ? null : Convert.FromBase64String((string)reader.Value);
                return bytes == null ? null : new Attachment(() => new MemoryStream(bytes));
            }
        }
    }

    public class IndexValue
    {
    }

    public class IndexCommand
    {
        public string Id { get; set; }
    }

    public class FindResult
    {
        public bool Ok { get; set; }
    }

    public interface IClient
    {
        FindConventions Conventions { get; }

        ITypeSearch<T> Search<T>();

        ITypeSearch<T> Search<T>(Language language);

        FilterBuilder<T> BuildFilter<T>();
    }

    public class Client : IClient
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
        internal readonly string SessionId = Guid.NewGuid().ToString("N");
        private readonly string baseUrl;

        public Client(string serviceUrl, string defaultIndex)
        {
            baseUrl = serviceUrl.TrimEnd('/') + "/" + defaultIndex + "/";
            Conventions = new FindConventions();
        }

        public FindConventions Conventions { get; }

        public static IClient CreateFromConfig()
        {
            var config = Configuration.GetConfiguration();
            if (string.IsNullOrWhiteSpace(config.ServiceUrl) || string.IsNullOrWhiteSpace(config.DefaultIndex))
            {
                throw new ConfigurationErrorsException("The episerver.find section with serviceUrl and defaultIndex is missing.");
            }

            return new Client(config.ServiceUrl, config.DefaultIndex);
        }

        public ITypeSearch<T> Search<T>() => Search<T>(null);

        public ITypeSearch<T> Search<T>(Language language)
        {
            return new TypeSearch<T>(new SearchState { Client = this, Type = typeof(T), Language = language, Filter = Filter.OfType(typeof(T)) });
        }

        public FilterBuilder<T> BuildFilter<T>() => new FilterBuilder<T>(null);

        internal JObject Call(string method, string path, object body = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
                request.Method = method;
                request.Proxy = null;
                if (body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, Settings));
                    request.ContentType = "application/json; charset=utf-8";
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                using (var response = request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException e)
            {
                string message = e.Message;
                if (e.Response != null)
                {
                    try
                    {
                        message = (string)Read(e.Response)["error"] ?? message;
                    }
                    catch (Exception)
                    {
                    }
                }

                throw new ServiceException("Find service " + method + " " + path + ": " + message, e);
            }
            catch (Exception e) when (!(e is ServiceException))
            {
                throw new ServiceException("Find service " + method + " " + path + ": " + e.Message, e);
            }
        }

        private static JObject Read(WebResponse response)
        {
            using (var reader = new JsonTextReader(new StreamReader(response.GetResponseStream(), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>
        /// Each call fetches every stored document of the type, or all documents when the type is
        /// null or object. Search, filtering and delete by filter then run in process over that
        /// list, whereas in EPiServer Find the service filters, scores and pages the query itself.
        /// </summary>
        internal List<Hit> Documents(Type type)
        {
            var path = "_doc" + (type == null || type == typeof(object) ? "" : "?type=" + Uri.EscapeDataString(type.FullName));
            return Call("GET", path)["hits"].Select(h => new Hit((JObject)h)).ToList();
        }

        internal FindResult Index(object document, Action<IndexCommand> commandAction)
        {
            var command = new IndexCommand();
            commandAction?.Invoke(command);
            var type = document.GetType();
            var id = command.Id ?? type.GetProperty("Id")?.GetValue(document)?.ToString() ?? Guid.NewGuid().ToString("N");
            var types = new[] { type }.Concat(Bases(type)).Concat(type.GetInterfaces()).Select(t => t.FullName).Distinct();
            var fields = new JObject();
            Tuple<Type, string, Func<object, object>>[] included;
            lock (Conventions.Fields)
            {
                included = Conventions.Fields.ToArray();
            }

            foreach (var field in included.Where(f => f.Item1.IsInstanceOfType(document)))
            {
                var value = field.Item3(document);
                fields[field.Item2] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
            }

            var body = new JObject
            {
                ["type"] = type.AssemblyQualifiedName,
                ["types"] = new JArray(types),
                ["doc"] = JToken.FromObject(document, Serializer),
                ["fields"] = fields
            };
            return new FindResult { Ok = (string)Call("PUT", "_doc/" + Uri.EscapeDataString(id), body)["status"] == "ok" };
        }

        private static IEnumerable<Type> Bases(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                yield return t;
            }
        }

        internal List<Tuple<string, string, bool>> SynonymPairs(Language language)
        {
            return Call("GET", "_synonyms?size=10000&from=0")["hits"]
                .Where(h => language == null || language.FieldSuffix == null || (string)h["language"] == null || (string)h["language"] == language.FieldSuffix)
                .Select(h => Tuple.Create((string)h["phrase"], (string)h["synonym"], (bool?)h["bidirectional"] ?? false))
                .ToList();
        }

        internal string Session()
        {
            var context = Type.GetType("System.Web.HttpContext, System.Web", false)?.GetProperty("Current")?.GetValue(null);
            var session = context?.GetType().GetProperty("Session")?.GetValue(context);
            return session?.GetType().GetProperty("SessionID")?.GetValue(session) as string ?? SessionId;
        }

        internal FindResult DeleteIds(IEnumerable<string> ids)
        {
            return new FindResult { Ok = (string)Call("POST", "_doc/_delete", new JObject { ["ids"] = new JArray(ids.ToArray()) })["status"] == "ok" };
        }
    }

    public static class ClientExtensions
    {
        /// <summary>
        /// The cast to Client means any other IClient implementation fails here with an
        /// InvalidCastException; in EPiServer Find, Index is a member of IClient itself.
        /// </summary>
        public static FindResult Index(this IClient client, object document, Action<IndexCommand> commandAction)
        {
            return ((Client)client).Index(document, commandAction);
        }

        public static FindResult DeleteByQuery(this IClient client, IdsQuery query)
        {
            return ((Client)client).DeleteIds(query.Ids);
        }

        /// <summary>
        /// Matching ids are found by fetching the documents and testing the filter locally, and
        /// then they are posted for deletion. When nothing matches, Ok is returned without a call,
        /// whereas EPiServer Find sends the filter to the service as a delete by query.
        /// </summary>
        public static FindResult Delete<T>(this IClient client, Expression<Func<T, Filter>> filterExpression)
        {
            var filter = Filter.OfType(typeof(T)) & Filter.FromExpression(filterExpression);
            var ids = ((Client)client).Documents(typeof(T)).Where(filter.Matches).Select(h => h.Id).ToList();
            return ids.Count == 0 ? new FindResult { Ok = true } : ((Client)client).DeleteIds(ids);
        }
    }

    internal class Hit
    {
        private object document;
        private bool loaded;

        public Hit(JObject json)
        {
            Id = (string)json["id"];
            TypeName = (string)json["type"];
            Types = new HashSet<string>((json["types"] as JArray ?? new JArray()).Select(t => (string)t));
            Json = json["doc"] as JObject ?? new JObject();
            Fields = json["fields"] as JObject ?? new JObject();
        }

        public string Id { get; }

        public string TypeName { get; }

        public HashSet<string> Types { get; }

        public JObject Json { get; }

        public JObject Fields { get; }

        public double Score { get; set; }

        public object Document
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    var type = TypeName == null ? null : Type.GetType(TypeName, false)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(TypeName.Split(',')[0], false)).FirstOrDefault(t => t != null);
                    document = type == null ? Json : Json.ToObject(type, Client.Serializer);
                }

                return document;
            }
        }

        public bool Is(Type type) => type == typeof(object) || Types.Contains(type.FullName);

        public T As<T>() => Document is T t ? t : default(T);

        public T Get<T>(string path)
        {
            object value = Document;
            foreach (var name in path.Split('.'))
            {
                if (value is JObject json)
                {
                    value = json[name];
                }
                else if (value != null)
                {
                    var property = value.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                    var field = property == null ? value.GetType().GetField(name) : null;
                    value = property != null ? property.GetValue(value) : field?.GetValue(value);
                }

                if (value == null)
                {
                    return default(T);
                }
            }

            if (value is JToken token)
            {
                return token.Type == JTokenType.Null ? default(T) : token.ToObject<T>(Client.Serializer);
            }

            return value is T result ? result : default(T);
        }

        public T Field<T>(string name)
        {
            var token = Fields[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                throw new NoStoredValue();
            }

            return token.ToObject<T>(Client.Serializer);
        }
    }

    internal class NoStoredValue : Exception
    {
    }
}

namespace EPiServer.Find.ClientConventions
{
    public class FindConventions
    {
        internal readonly List<Tuple<Type, string, Func<object, object>>> Fields = new List<Tuple<Type, string, Func<object, object>>>();

        public TypeConventionBuilder<T> ForInstancesOf<T>() => new TypeConventionBuilder<T>(this);
    }

    public class TypeConventionBuilder<T>
    {
        private readonly FindConventions conventions;

        internal TypeConventionBuilder(FindConventions conventions)
        {
            this.conventions = conventions;
        }

        public TypeConventionBuilder<T> IncludeField<TValue>(Expression<Func<T, TValue>> fieldSelector)
        {
            var body = fieldSelector.Body is UnaryExpression u ? u.Operand : fieldSelector.Body;
            var name = body is MethodCallExpression m ? m.Method.Name : ((MemberExpression)body).Member.Name;
            var getter = fieldSelector.Compile();
            lock (conventions.Fields)
            {
                conventions.Fields.RemoveAll(f => f.Item1 == typeof(T) && f.Item2 == name);
                conventions.Fields.Add(Tuple.Create(typeof(T), name, (Func<object, object>)(o => getter((T)o))));
            }

            return this;
        }
    }
}

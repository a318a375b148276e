// Stand-in for the hosted EPiServer Find service: in-memory HTTP/JSON server on loopback (routes: README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FindService
{
    public class FindServer : IDisposable
    {
        private class Index
        {
            public List<JObject> Docs = new List<JObject>(), Synonyms = new List<JObject>(), RelatedQueries = new List<JObject>();
            public List<JObject> Connectors = new List<JObject>(), Tracks = new List<JObject>();
            public Dictionary<string, JObject> Jobs = new Dictionary<string, JObject>();
        }

        private class HttpError : Exception
        {
            public int Code;

            public HttpError(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        private readonly object _lock = new object();
        /// <summary>
        /// All indexes are kept only in this in-memory dictionary, so every document, synonym and
        /// statistic is lost when the process ends, unlike the hosted service, which keeps stored
        /// data.
        /// </summary>
        private readonly Dictionary<string, Index> _indexes = new Dictionary<string, Index>();
        private readonly int _port;
        private HttpListener _listener;
        private int _nextId;

        public FindServer(int port)
        {
            _port = port;
        }

        public void Start()
        {
            _listener = new HttpListener();
            // This stub serves plain HTTP on the loopback address only, unlike the hosted service,
            // which is reached over HTTPS.
            _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            _listener.Start();
            var listener = _listener;
            new Thread(() => Loop(listener)) { IsBackground = true, Name = "FindService" }.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Stop();
                listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Loop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Serve(context);
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            int code = 200;
            JObject result;
            try
            {
                result = context.Request.HttpMethod == "OPTIONS" ? Ok() : Handle(context.Request);
            }
            catch (HttpError e)
            {
                code = e.Code;
                result = Error(e.Message);
            }
            catch (Exception e)
            {
                code = 400;
                result = Error((e is JsonException ? "Bad JSON: " : "Bad request: ") + e.Message);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(result.ToString(Formatting.None));
                response.StatusCode = code;
                response.ContentType = "application/json; charset=utf-8";
                response.Headers["Access-Control-Allow-Origin"] = "*";
                response.Headers["Access-Control-Allow-Methods"] = "*";
                response.Headers["Access-Control-Allow-Headers"] = "*";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private JObject Handle(HttpListenerRequest request)
        {
            string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;
            var query = request.QueryString;
            JObject body = null;
            if (method == "POST" || method == "PUT")
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    body = string.IsNullOrWhiteSpace(text) ? new JObject() : Parse(text);
                }
            }
            if (path.Length < 2)
            {
                throw new HttpError(404, "Unknown path: " + request.Url.AbsolutePath);
            }
            string exact = method + " " + string.Join("/", path.Skip(1));
            string withId = method + " " + string.Join("/", path.Skip(1).Take(path.Length - 2)) + "/{id}";
            string id = path[path.Length - 1];
            int size = Int(query["size"], 10), from = Int(query["from"], 0);
            lock (_lock)
            {
                Index index;
                // This stub creates any index name it has not seen on the first request, unlike
                // the hosted service, where an index has to exist for the account first.
                if (!_indexes.TryGetValue(path[0], out index))
                {
                    _indexes[path[0]] = index = new Index();
                }
                switch (exact)
                {
                    // This stub returns every stored document of the requested type, with no
                    // full-text query, relevance ranking or paging, unlike the hosted service,
                    // which searches and ranks results.
                    case "GET _doc":
                        string type = query["type"];
                        var docs = index.Docs.Where(d => type == null || d["types"] is JArray t && t.Any(x => (string)x == type));
                        return List(docs, int.MaxValue, 0);
                    case "POST _doc/_delete":
                        var ids = new HashSet<string>(((JArray)body["ids"] ?? new JArray()).Select(x => (string)x));
                        return Ok("deleted", index.Docs.RemoveAll(d => ids.Contains((string)d["id"])));
                    case "GET _synonyms":
                        return List(index.Synonyms, size, from);
                    case "POST _synonyms":
                        return Ok("id", Add(index.Synonyms, new JObject
                        {
                            ["id"] = null, ["phrase"] = body["phrase"], ["synonym"] = body["synonym"],
                            ["bidirectional"] = body["bidirectional"] ?? false, ["language"] = body["language"]
                        }));
                    case "POST _stats/query":
                        index.Tracks.Add(body);
                        return Ok();
                    case "GET _stats/top":
                        return Ok("total", index.Tracks.Count, "hits", Counts(index.Tracks, size));
                    case "GET _stats/also":
                        string q = query["query"] ?? "";
                        var sessions = new HashSet<string>(index.Tracks.Where(t => Same(t["query"], q) && (string)t["session"] != null)
                            .Select(t => (string)t["session"]));
                        var others = index.Tracks.Where(t => sessions.Contains((string)t["session"]) && !Same(t["query"], q))
                            .GroupBy(t => (string)t["session"] + "\n" + ((string)t["query"] ?? "").ToLowerInvariant()).Select(g => g.First());
                        return Ok("hits", Counts(others, size));
                    case "GET _didyoumean/list":
                        var tags = (query.GetValues("tags") ?? new string[0]).SelectMany(t => t.Split(','))
                            .Where(t => t.Length > 0).ToList();
                        string match = query["query"];
                        return List(index.RelatedQueries.Where(r => (match == null || Same(r["query"], match))
                            && tags.All(t => r["tags"] is JArray a && a.Any(x => Same(x, t)))), size, from);
                    case "POST _didyoumean":
                        return Ok("id", Add(index.RelatedQueries, body));
                    case "GET _admin/connector":
                        return List(index.Connectors, size, from);
                    case "POST _admin/connector":
                        if (string.IsNullOrEmpty(query["id"]))
                        {
                            return Ok("id", Add(index.Connectors, body));
                        }
                        Replace(index.Connectors, query["id"], body);
                        return Ok("id", query["id"]);
                    case "GET _admin/connector_job/status":
                        return List(index.Connectors.Select(c => Job(index, (string)c["id"])), size, from);
                }
                switch (path.Length > 2 ? withId : "")
                {
                    case "GET _doc/{id}":
                        return Ok("item", Find(index.Docs, id));
                    case "PUT _doc/{id}":
                        var doc = new JObject { ["id"] = id };
                        doc.Merge(body);
                        doc["id"] = id;
                        Put(index.Docs, doc);
                        return Ok("id", id);
                    case "DELETE _synonyms/{id}":
                        index.Synonyms.Remove(Find(index.Synonyms, id));
                        return Ok();
                    case "GET _didyoumean/{id}":
                        return Ok("item", Find(index.RelatedQueries, id));
                    case "POST _didyoumean/{id}":
                        Replace(index.RelatedQueries, id, body);
                        return Ok("id", id);
                    case "DELETE _didyoumean/{id}":
                        index.RelatedQueries.Remove(Find(index.RelatedQueries, id));
                        return Ok();
                    case "DELETE _admin/connector/{id}":
                        index.Connectors.Remove(Find(index.Connectors, id));
                        index.Jobs.Remove(id);
                        return Ok();
                    case "GET _admin/connector_job/start/{id}":
                    case "GET _admin/connector_job/stop/{id}":
                        JObject job = Job(index, id);
                        bool start = path[path.Length - 2] == "start";
                        job["state"] = start ? "running" : "stopped";
                        job[start ? "started" : "stopped"] = DateTime.UtcNow.ToString("o");
                        return Ok("id", id, "state", job["state"]);
                }
                throw new HttpError(404, "Unknown route: " + method + " " + request.Url.AbsolutePath);
            }
        }

        private static JObject Parse(string text)
        {
            try
            {
                return Parse(text, FloatParseHandling.Decimal);
            }
            catch (JsonReaderException)
            {
                return Parse(text, FloatParseHandling.Double);
            }
        }

        private static JObject Parse(string text, FloatParseHandling floats)
        {
            var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = floats };
            using (reader)
            {
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read() && reader.TokenType != JsonToken.Comment)
                {
                    throw new HttpError(400, "Bad JSON: trailing content");
                }
                return token as JObject ?? throw new HttpError(400, "Bad JSON: an object was expected");
            }
        }

        private static int Int(string value, int fallback)
        {
            int result;
            return int.TryParse(value, out result) ? result : fallback;
        }

        private static bool Same(JToken token, string value)
        {
            return string.Equals((string)token, value, StringComparison.OrdinalIgnoreCase);
        }

        private static JObject Error(string message)
        {
            return new JObject { ["status"] = "error", ["error"] = message };
        }

        private static JObject Ok(params object[] pairs)
        {
            var result = new JObject { ["status"] = "ok" };
            for (int i = 0; i < pairs.Length; i += 2)
            {
                result[(string)pairs[i]] = pairs[i + 1] == null ? JValue.CreateNull() : JToken.FromObject(pairs[i + 1]);
            }
            return result;
        }

        private static JObject List(IEnumerable<JObject> items, int size, int from)
        {
            var all = items.ToList();
            return Ok("total", all.Count, "hits", new JArray(all.Skip(Math.Max(from, 0)).Take(Math.Max(size, 0))));
        }

        private static JArray Counts(IEnumerable<JObject> tracks, int size)
        {
            var groups = tracks.GroupBy(t => (string)t["query"] ?? "", StringComparer.OrdinalIgnoreCase)
                .Select(g => new { query = g.First()["query"], count = g.Count() })
                .OrderByDescending(g => g.count).Take(Math.Max(size, 0));
            return new JArray(groups.Select(g => new JObject { ["query"] = g.query, ["count"] = g.count }));
        }

        private static JObject Find(List<JObject> items, string id)
        {
            return items.FirstOrDefault(i => (string)i["id"] == id) ?? throw new HttpError(404, "The id " + id + " was not found.");
        }

        private static void Put(List<JObject> items, JObject item)
        {
            int at = items.FindIndex(i => (string)i["id"] == (string)item["id"]);
            if (at < 0)
            {
                items.Add(item);
            }
            else
            {
                items[at] = item;
            }
        }

        private static void Replace(List<JObject> items, string id, JObject item)
        {
            Find(items, id);
            item["id"] = id;
            Put(items, item);
        }

        private string Add(List<JObject> items, JObject item)
        {
            if (string.IsNullOrEmpty((string)item["id"]))
            {
                item["id"] = (++_nextId).ToString();
            }
            Put(items, item);
            return (string)item["id"];
        }

        private static JObject Job(Index index, string id)
        {
            JObject connector = Find(index.Connectors, id), job;
            if (!index.Jobs.TryGetValue(id, out job))
            {
                index.Jobs[id] = job = new JObject { ["id"] = id, ["name"] = null, ["type"] = null, ["state"] = "idle", ["started"] = null, ["stopped"] = null };
            }
            job["name"] = connector["name"];
            job["type"] = connector["type"];
            return job;
        }
    }
}

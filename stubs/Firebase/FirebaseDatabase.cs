// Replacement for the Firebase Realtime Database (the service is not here): a JSON tree kept in the local file that the
// database URL names (a plain path or a file:// URL). Tasks finish off the frame loop; a null write removes; writes save the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        static readonly Dictionary<string, FirebaseDatabase> instances = new Dictionary<string, FirebaseDatabase>();
        readonly string file;

        FirebaseDatabase(string url)
        {
            file = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : url;
        }

        // One database per URL, as FirebaseDatabase.GetInstance(app) gives for the app's URL.
        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                string url = FirebaseApp.DefaultInstance.databaseUrl ?? "";
                lock (instances)
                {
                    if (!instances.TryGetValue(url, out var db)) instances[url] = db = new FirebaseDatabase(url);
                    return db;
                }
            }
        }

        public DatabaseReference GetReference(string path) => new DatabaseReference(this, Split(path));

        // The file is local, so there is no connection to open or drop; the switch is only reported.
        public void GoOnline() => HostLog.Write("[FirebaseDatabase] online");
        public void GoOffline() => HostLog.Write("[FirebaseDatabase] offline");

        internal static string[] Split(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);

        internal JToken Read(string[] path)
        {
            lock (this)
            {
                JToken node = Load();
                foreach (string key in path) node = ChildOf(node, key);
                return node?.DeepClone();
            }
        }

        internal void Write(string[] path, JToken value)
        {
            lock (this)
            {
                JToken root = Load();
                if (path.Length == 0) root = value;
                else
                {
                    JObject parent = AsObject(root);
                    root = parent;
                    var parents = new List<JObject> { parent };
                    for (int i = 0; i < path.Length - 1; i++)
                    {
                        JObject next = AsObject(parent[path[i]]);
                        if (next.Parent == null) parent[path[i]] = next;
                        parent = next;
                        parents.Add(parent);
                    }
                    if (value == null) parent.Remove(path[path.Length - 1]);
                    else parent[path[path.Length - 1]] = value;
                    // The service keeps no empty nodes: parents left empty by a removal go too.
                    for (int i = parents.Count - 1; i > 0 && !parents[i].HasValues; i--) parents[i - 1].Remove(path[i - 1]);
                    if (!root.HasValues) root = null;
                }
                File.WriteAllText(file, root == null ? "null" : root.ToString(Formatting.Indented));
            }
        }

        JToken Load() => File.Exists(file) ? Parse(File.ReadAllText(file)) : null;

        internal static JToken Parse(string json)
        {
            JToken token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return token == null || token.Type == JTokenType.Null ? null : token;
        }

        static JToken ChildOf(JToken node, string key)
        {
            if (node is JObject o) return o[key];
            if (node is JArray a && int.TryParse(key, out int i) && i >= 0 && i < a.Count) return a[i];
            return null;
        }

        // The service stores lists as objects keyed "0", "1", ...; a node written into becomes one.
        static JObject AsObject(JToken node)
        {
            if (node is JObject o) return o;
            var result = new JObject();
            if (node is JArray a)
                for (int i = 0; i < a.Count; i++) result[i.ToString()] = a[i];
            return result;
        }
    }

    public sealed class DatabaseReference
    {
        readonly FirebaseDatabase db;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase db, string[] path)
        {
            this.db = db;
            this.path = path;
        }

        public DatabaseReference Child(string pathString) => new DatabaseReference(db, path.Concat(FirebaseDatabase.Split(pathString)).ToArray());

        public Task<DataSnapshot> GetValueAsync() => Task.Run(() => new DataSnapshot(path.LastOrDefault(), db.Read(path)));

        public Task SetRawJsonValueAsync(string jsonValue) => Task.Run(() => db.Write(path, jsonValue == null ? null : FirebaseDatabase.Parse(jsonValue)));
    }

    public sealed class DataSnapshot
    {
        readonly JToken value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            this.value = value;
        }

        public string Key { get; }

        public long ChildrenCount => Children.LongCount();

        // Children come in the service's key order: integer keys first by value, then the others by text.
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                IEnumerable<KeyValuePair<string, JToken>> items =
                    value is JObject o ? o.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value))
                    : value is JArray a ? a.Select((v, i) => new KeyValuePair<string, JToken>(i.ToString(), v))
                    : Enumerable.Empty<KeyValuePair<string, JToken>>();
                return items
                    .Where(p => p.Value.Type != JTokenType.Null)
                    .OrderBy(p => long.TryParse(p.Key, out _) ? 0 : 1)
                    .ThenBy(p => long.TryParse(p.Key, out long n) ? n : 0)
                    .ThenBy(p => p.Key, StringComparer.Ordinal)
                    .Select(p => new DataSnapshot(p.Key, p.Value));
            }
        }

        public string GetRawJsonValue() => value?.ToString(Formatting.None);
    }
}

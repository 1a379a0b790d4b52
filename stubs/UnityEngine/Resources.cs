// Stand-in for the Unity engine (not here): Resources (the Resources folder at HostSettings.resourcesPath), ResourceRequest, TextAsset.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);

        internal TextAsset(string name, byte[] bytes) { this.name = name; this.bytes = bytes; }

        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        internal void Finish() => isDone = true;
    }

    public static class Resources
    {
        // Unity's name rule: a file's name minus its last extension is its asset name ("X.mid.bytes" is "X.mid").
        static string AssetName(string file) => Path.GetFileNameWithoutExtension(file);

        static Object Make(Type type, string file)
        {
            var bytes = File.ReadAllBytes(file);
            var ext = Path.GetExtension(file).ToLowerInvariant();
            bool audio = ext == ".wav" || ext == ".mp3" || ext == ".ogg";
            if (audio && type.IsAssignableFrom(typeof(AudioClip))) return AudioClip.Decode(AssetName(file), bytes);
            if (!audio && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(AssetName(file), bytes);
            // Any other asset type, or an extension that doesn't match T, gives null in this stub.
            // Unity also loads textures, prefabs and other asset kinds.
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(HostSettings.resourcesPath, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            var name = Path.GetFileName(path);
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                .Where(f => string.Equals(AssetName(f), name, StringComparison.OrdinalIgnoreCase))
                .Select(f => Make(typeof(T), f) as T).FirstOrDefault(a => a != null);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest();
            // asset stays null until EngineLoop runs this posted job. In Unity, reading asset
            // before the load is done blocks until the asset is loaded.
            EngineLoop.Post(() => { request.asset = Load<T>(path); request.Finish(); });
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(HostSettings.resourcesPath, path);
            if (!Directory.Exists(folder)) return new T[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Make(typeof(T), f) as T).Where(a => a != null).ToArray();
        }
    }
}

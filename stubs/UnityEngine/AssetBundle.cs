// Stand-in for the Unity engine (not here): AssetBundle, read from its bytes as a zip of named assets; AssetBundleRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        internal void Finish() => isDone = true;
    }

    public class AssetBundle : Object
    {
        Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly List<Object> loaded = new List<Object>();

        // Bytes that are no zip give no bundle, as Unity gives none for bytes that are no bundle.
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                    {
                        var data = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(data);
                        bundle.entries[e.FullName.ToLowerInvariant()] = data.ToArray();
                    }
                return bundle;
            }
            catch (InvalidDataException) { return null; }
        }

        public string[] GetAllAssetNames() => entries.Keys.ToArray();

        // An asset is named by its path or its file name, each with or without the extension.
        static bool Names(string path, string name)
        {
            var bare = Path.ChangeExtension(path, null);
            return path == name || bare == name || bare.EndsWith("/" + name) || Path.GetFileName(path) == name;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            var request = new AssetBundleRequest();
            var key = entries.Keys.FirstOrDefault(k => Names(k, name.ToLowerInvariant()));
            EngineLoop.Post(() =>
            {
                if (key != null) request.asset = Make(typeof(T), key, entries[key]);
                if (request.asset != null) loaded.Add(request.asset);
                request.Finish();
            });
            return request;
        }

        /// <summary>
        /// Only audio clips, textures and text assets can come out of a bundle in this stub; Unity
        /// bundles also hold prefabs, materials and other asset types.
        /// </summary>
        static Object Make(Type type, string path, byte[] bytes)
        {
            var ext = Path.GetExtension(path);
            var name = Path.GetFileNameWithoutExtension(path);
            if (ext == ".mp3" || ext == ".wav" || ext == ".ogg") return type.IsAssignableFrom(typeof(AudioClip)) ? AudioClip.Decode(name, bytes) : null;
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return type.IsAssignableFrom(typeof(Texture2D)) ? Texture2D.FromBytes(bytes, name) : null;
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(name, bytes) : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            entries = new Dictionary<string, byte[]>();
            if (unloadAllLoadedObjects) foreach (var o in loaded) DestroyImmediate(o);
            loaded.Clear();
        }
    }
}

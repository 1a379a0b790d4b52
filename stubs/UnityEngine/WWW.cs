// Stand-in for the Unity engine (not here): WWW, Caching and the HTTP/file transfer under them (UnityEngine.Networking).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>One GET or POST of an http(s):// or file:// URL, run in the background.</summary>
    public class HttpTransfer
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        volatile float received;
        readonly int startFrame = Time.frameCount;

        // As in Unity, a transfer is never done in the frame that started it.
        public bool isDone => done && (Time.frameCount != startFrame || !EngineLoop.IsMainThread);
        public float progress => done ? 1f : received;
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public HttpTransfer(string url, byte[] postData = null, Dictionary<string, string> headers = null, string saveTo = null)
        {
            Task.Run(async () =>
            {
                try { await Run(url, postData, headers); }
                catch (Exception e) { error = e.Message; }
                if (error == null && saveTo != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(saveTo));
                    File.WriteAllBytes(saveTo, bytes);
                }
                done = true;
            });
        }

        public void Abort() => cancel.Cancel();

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath)) { error = "Couldn't open file " + uri.LocalPath; return; }
                bytes = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
                return;
            }
            if (uri.Scheme != "http" && uri.Scheme != "https") { error = "Unsupported protocol"; return; }
            // The device's network is this machine only: any other host name does not resolve.
            if (!HostSettings.online || !uri.IsLoopback) { error = "Couldn't resolve host name"; return; }

            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            HttpResponseMessage response;
            try { response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token); }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError) { error = "Couldn't resolve host name"; return; }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError) { error = "Cannot connect to destination host"; return; }

            long? length = response.Content.Headers.ContentLength;
            var body = new MemoryStream();
            using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
            {
                var buffer = new byte[81920];
                int n;
                while ((n = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                {
                    body.Write(buffer, 0, n);
                    if (length > 0) received = Math.Min(0.99f, (float)body.Length / length.Value);
                }
            }
            bytes = body.ToArray();
            if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
    }
}

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly string url;
        readonly HttpTransfer transfer;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            transfer = new HttpTransfer(url, postData, headers);
        }

        WWW(string url, HttpTransfer transfer) { this.url = url; this.transfer = transfer; }

        public bool isDone => transfer.isDone;
        public float progress => transfer.progress;
        public string error => isDone ? transfer.error : null;
        public byte[] bytes => (isDone ? transfer.bytes : null) ?? new byte[0];
        public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd();
        public Texture2D texture => Texture2D.FromBytes(bytes);
        public AssetBundle assetBundle => bundle ??= isDone && error == null ? AssetBundle.FromBytes(bytes) : null;

        /// <summary>
        /// The threeD and stream arguments are ignored here, while Unity uses them to make a 3D or
        /// a streamed clip.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) =>
            AudioClip.Decode(Path.GetFileNameWithoutExtension(new Uri(url).LocalPath), bytes);

        // Unity's escaping: space as '+', reserved and non-ASCII bytes as lower-case %xx.
        public static string EscapeURL(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ') sb.Append('+');
                else if (b < 32 || b > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Here the returned WWW still gives the cached file's bytes and text, while Unity supports
        /// only the asset bundle from a WWW made this way.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var cached = Caching.PathOf(url, version);
            return File.Exists(cached)
                ? new WWW(url, new HttpTransfer(new Uri(cached).AbsoluteUri))
                : new WWW(url, new HttpTransfer(url, saveTo: cached));
        }

        public void Dispose()
        {
            if (!isDone) transfer.Abort();
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Fixed at true in this stub; Unity's Caching.ready is false until its cache has
        /// initialized.
        /// </summary>
        public static bool ready => true;

        public static bool IsVersionCached(string url, int version) => File.Exists(PathOf(url, version));

        internal static string PathOf(string url, int version) =>
            Path.Combine(Application.persistentDataPath, "UnityCache", Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))), version.ToString());
    }
}

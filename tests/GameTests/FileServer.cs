/*
 * Runs a small HTTP server on a background thread for the load tests. Each request path is looked
 * up in the given dictionary and answered with its bytes, and unknown paths get 404. A "/stall"
 * request is taken but never answered, so the client waits until it gives up. Dispose closes the
 * listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>Serves files on 127.0.0.1; "/stall" never answers, other paths give 404.</summary>
sealed class FileServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly string url;

    public FileServer(Dictionary<string, byte[]> files)
    {
        // Port 0 makes the system pick a free port, which is read and then released so the HTTP
        // listener can claim it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = listener.GetContext();
                    if (c.Request.Url.AbsolutePath == "/stall") continue;
                    if (files.TryGetValue(c.Request.Url.AbsolutePath, out var bytes))
                    {
                        c.Response.ContentLength64 = bytes.Length;
                        c.Response.OutputStream.Write(bytes);
                    }
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Close();
}

using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A web server on 127.0.0.1 that serves the files a test puts in it, and points the host names
    /// that the game names at itself through the engine stand-in's WWW host setting.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keyed by the unescaped request path, such as "/a b.txt"; concurrent because tests write
        /// it while the serving thread reads it.
        /// </summary>
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly int Port;

        public LocalServer(params string[] hostNames)
        {
            // Port 0 lets the system pick a free port, which is released and then claimed by the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            foreach (var host in hostNames) WWW.HostMap[host] = "127.0.0.1:" + Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Put(string path, string text) => Files[path] = System.Text.Encoding.UTF8.GetBytes(text);
        public void Put(string path, byte[] data) => Files[path] = data;

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Once Dispose stops the listener, GetContext throws and the thread ends.
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                var path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
                Requests.Enqueue(path);
                if (Files.TryGetValue(path, out var body))
                {
                    ctx.Response.StatusCode = 200;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            WWW.HostMap.Clear();
            _listener.Stop();
            _listener.Close();
        }
    }
}

// Stand-in for the Unity engine's WWW and WWWForm over a real HTTP client (and file:// URLs). A request completes
// when it is made. The host setting (WWW.HostMap, or UNITY_WWW_HOSTS="name=127.0.0.1:port,...") points the host
// names that the game names at this machine; with the device offline every request fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Host name (as the game names it) to "127.0.0.1:port" on this machine.</summary>
        public static readonly Dictionary<string, string> HostMap = LoadHostMap();

        public string url { get; }
        public byte[] bytes { get; private set; } = Array.Empty<byte>();
        public string error { get; private set; }
        public bool isDone => true;
        public float progress => 1f;
        public int bytesDownloaded => bytes.Length;
        public string text => Encoding.UTF8.GetString(bytes);
        public Texture2D texture { get { var t = new Texture2D(1, 1); t.LoadImage(bytes); return t; } }
        public override bool keepWaiting => false;

        public WWW(string url) : this(url, (byte[])null) { }

        /// <summary>
        /// Only the form's body is passed on, so no Content-Type header with the form's boundary
        /// reaches the server, whereas Unity's WWW sends the form's headers along with its data.
        /// </summary>
        public WWW(string url, WWWForm form) : this(url, form?.data) { }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    error = "Cannot resolve destination host";
                    return;
                }
                var uri = Map(new Uri(url.Contains("://") ? url : "http://" + url));
                // The call blocks the caller until the reply arrives or the 20-second timeout
                // passes, whereas Unity's WWW returns at once and downloads in the background.
                var response = postData == null
                    ? Client.GetAsync(uri).GetAwaiter().GetResult()
                    : Client.PostAsync(uri, new ByteArrayContent(postData)).GetAwaiter().GetResult();
                bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception ex)
            {
                error = ex.GetBaseException().Message;
                bytes = Array.Empty<byte>();
            }
        }

        static Uri Map(Uri uri)
        {
            if (!HostMap.TryGetValue(uri.Host, out var target)) return uri;
            return new Uri("http://" + target + uri.PathAndQuery);
        }

        static Dictionary<string, string> LoadHostMap()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                if (parts.Length == 2) map[parts[0].Trim()] = parts[1].Trim();
            }
            return map;
        }

        /// <summary>
        /// Spaces come out as %20 here, whereas Unity's EscapeURL writes them as a plus sign.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<(string Name, byte[] Data, string File, string Mime)> _fields = new List<(string, byte[], string, string)>();
        const string Boundary = "----UnityFormBoundary";

        public void AddField(string name, string value) => _fields.Add((name, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public void AddBinaryData(string name, byte[] data, string fileName = null, string mimeType = null) =>
            _fields.Add((name, data, fileName ?? name, mimeType ?? "application/octet-stream"));

        /// <summary>The fields as they were added, for a reader such as a sharing service.</summary>
        public IReadOnlyList<(string Name, byte[] Data, string File, string Mime)> Fields => _fields;

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in _fields)
                {
                    Write("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Name + "\"" +
                      (f.File != null ? "; filename=\"" + f.File + "\"\r\nContent-Type: " + f.Mime : "") + "\r\n\r\n");
                    ms.Write(f.Data, 0, f.Data.Length);
                    Write("\r\n");
                }
                Write("--" + Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The game imports this namespace but calls nothing in it.</summary>
    internal static class NetworkingNamespace { }
}
namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

// Stand-in for the Unity engine's web access (WWW, WWWForm, UnityWebRequest): file:// URLs and http(s) on
// 127.0.0.1/localhost only; anything else fails with an error string. Requests complete over frames (more of
// them for an http answer's body on a slow line: EngineHost.NetworkBytesPerFrame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class Web
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        readonly int startFrame = Time.frameCount;
        bool overHttp;
        public byte[] data = new byte[0];
        public string error;
        public long status;
        public Dictionary<string, string> headers = new Dictionary<string, string>();

        static readonly List<Task> pending = new List<Task>();
        public Web(string url, string method, byte[] body, IDictionary<string, string> reqHeaders) { task = Run(url, method, body, reqHeaders); lock (pending) pending.Add(task); }
        // Called at the end of each frame: a request ends within the frame it was sent in, so it is done
        // on the next frame whatever the wall clock says (the host runs frames as fast as it likes).
        internal static void Settle()
        {
            Task[] all; lock (pending) { all = pending.ToArray(); pending.Clear(); }
            foreach (var t in all) t.Wait(TimeSpan.FromSeconds(35));
        }
        public bool Done => task.IsCompleted && Time.frameCount > startFrame + (overHttp && EngineHost.NetworkBytesPerFrame > 0 ? data.Length / EngineHost.NetworkBytesPerFrame : 0);
        /// <summary>
        /// Progress is 0 until the request is done and then 1, unlike Unity, which reports partial
        /// progress while data arrives.
        /// </summary>
        public float Progress => Done ? 1f : 0f;
        public static string Decode(byte[] b)
        {
            if (b == null) return "";
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }

        async Task Run(string url, string method, byte[] body, IDictionary<string, string> reqHeaders)
        {
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { error = "Malformed URL: " + url; return; }
                if (uri.IsFile)
                {
                    string path = uri.LocalPath;
                    if (!File.Exists(path)) { error = "Couldn't open file " + path; status = 404; return; }
                    data = await Task.Run(() => File.ReadAllBytes(path)).ConfigureAwait(false); status = 200;
                    return;
                }
                if ((uri.Scheme != "http" && uri.Scheme != "https") || !(uri.Host == "127.0.0.1" || uri.Host == "localhost"))
                {
                    error = "Cannot resolve destination host"; return;
                }
                overHttp = true;
                var req = new HttpRequestMessage(new HttpMethod(method ?? (body != null ? "POST" : "GET")), uri);
                string ctype = null;
                if (reqHeaders != null)
                    foreach (var h in reqHeaders)
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) ctype = h.Value;
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", ctype ?? "application/x-www-form-urlencoded");
                }
                using (var resp = await http.SendAsync(req).ConfigureAwait(false))
                {
                    status = (long)resp.StatusCode;
                    data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!resp.IsSuccessStatusCode) error = status + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : e.Message; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Web web;
        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { this.url = url; web = new Web(url, null, postData, headers); }
        public string url { get; }
        public bool isDone => web.Done;
        public float progress => web.Progress;
        public override bool keepWaiting => !web.Done;
        public string error => isDone ? web.error : null;
        public byte[] bytes => isDone ? web.data : new byte[0];
        public string text => isDone ? Web.Decode(web.data) : "";
        public Dictionary<string, string> responseHeaders => isDone ? web.headers : new Dictionary<string, string>();
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        /// <summary>
        /// Does nothing here; in Unity, disposing a WWW aborts a download that is still running.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] value, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----standin" + Guid.NewGuid().ToString("N");
        bool multipart;
        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
        };
        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" + (f.file != null ? "; filename=\"" + f.file + "\"" : "") + "\r\n");
                    W("Content-Type: " + (f.mime ?? "text/plain; charset=\"utf-8\"") + "\r\n\r\n");
                    ms.Write(f.value, 0, f.value.Length); W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal Web web;
        public byte[] data => web != null && web.Done ? web.data : null;
        public string text => web != null && web.Done ? Web.Decode(web.data) : null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> reqHeaders = new Dictionary<string, string>();
        byte[] body;
        Web web;
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public string url { get; set; }
        public string method { get; set; }
        /// <summary>
        /// Every request gets a download handler here, while Unity's two-argument constructor
        /// attaches none and leaves downloadHandler null.
        /// </summary>
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => web != null && web.Done;
        public string error => isDone ? web.error : null;
        public long responseCode => isDone ? web.status : 0;
        public bool isNetworkError => isDone && web.error != null && web.status == 0;
        public bool isHttpError => isDone && web.status >= 400;
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, "POST") { body = form.data };
            foreach (var h in form.headers) r.reqHeaders[h.Key] = h.Value;
            return r;
        }
        public void SetRequestHeader(string name, string value) => reqHeaders[name] = value;
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            web = new Web(url, method, body, reqHeaders); downloadHandler.web = web;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Engine.tickers.Add(() => { if (!web.Done) return false; op.Finish(); return true; });
            return op;
        }
        /// <summary>
        /// Empty in this stub, so the request keeps running; Unity's Dispose aborts it and frees
        /// its resources.
        /// </summary>
        public void Dispose() { }
    }
}

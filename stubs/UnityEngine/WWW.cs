// Stand-in for the Unity engine: WWW and WWWForm over HttpClient (file:// URLs read local files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly object sync = new object();
        static int inFlight;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] data = Array.Empty<byte>();
        string failure;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        Texture2D loadedTexture;

        public string url { get; }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var sendHeaders = headers == null ? null : new Dictionary<string, string>(headers);
            lock (sync) inFlight++;
            Task.Run(() => Fetch(postData, sendHeaders));
        }

        public bool isDone => done;
        /// <summary>
        /// Progress jumps from 0 to 1 when the request finishes, whereas Unity's WWW reports how
        /// much has been transferred in between.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public float uploadProgress => done ? 1f : 0f;
        public string error => done ? failure : null;
        public byte[] bytes => done ? data : Array.Empty<byte>();

        public string text
        {
            get
            {
                if (!done) return "";
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        /// <summary>Keys in upper case, "STATUS" holds the status line.</summary>
        public Dictionary<string, string> responseHeaders => done ? headers : new Dictionary<string, string>();

        public Texture2D texture
        {
            get
            {
                if (!done) return null;
                if (loadedTexture == null)
                {
                    loadedTexture = new Texture2D(2, 2);
                    // Data that is not PNG or JPEG gives a blank 8 by 8 texture here, where Unity
                    // gives a small question-mark image.
                    if (!loadedTexture.LoadImage(data)) loadedTexture = new Texture2D(8, 8);
                }
                return loadedTexture;
            }
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }

        internal static bool Pending { get { lock (sync) return inFlight > 0; } }

        // Lets a frame wait (real time, at most ms) for requests in flight, so simulated frames do not outrun the network.
        internal static void WaitForRequests(int ms)
        {
            long deadline = Environment.TickCount64 + ms;
            lock (sync)
                while (inFlight > 0)
                {
                    long left = deadline - Environment.TickCount64;
                    if (left <= 0) break;
                    Monitor.Wait(sync, (int)left);
                }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);

        // No network here but this machine: a URL of an outside host is sent to ASKSTEVE_INTERNET_URL (a server on this machine).
        static string Route(string url)
        {
            var uri = new Uri(url);
            if (uri.IsLoopback) return url;
            var local = new Uri(Environment.GetEnvironmentVariable("ASKSTEVE_INTERNET_URL") ?? Environment.GetEnvironmentVariable("ASKSTEVE_API_URL") ?? "http://localhost:5080/");
            // Unlike Unity, every URL of another host goes to the local base instead of the real
            // server. Scheme, host and port come from the base, and because PathAndQuery starts
            // with a slash it also replaces the base's own path. Only the path and query of the
            // original survive; its fragment and any user info are dropped.
            return new Uri(local, uri.PathAndQuery).ToString();
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> sendHeaders)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    var path = new Uri(url).LocalPath;
                    if (File.Exists(path)) data = File.ReadAllBytes(path);
                    else failure = "Couldn't open file " + path;
                    return;
                }
                using (var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Route(url)))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    if (sendHeaders != null)
                        foreach (var h in sendHeaders)
                        {
                            if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                            {
                                if (request.Content == null) continue;
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (var response = await client.SendAsync(request, cancel.Token))
                    {
                        data = await response.Content.ReadAsByteArrayAsync();
                        int code = (int)response.StatusCode;
                        var reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                        var received = new Dictionary<string, string>
                        {
                            ["STATUS"] = string.Format(CultureInfo.InvariantCulture, "HTTP/{0}.{1} {2} {3}", response.Version.Major, response.Version.Minor, code, reason)
                        };
                        foreach (var h in response.Headers) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        headers = received;
                        if (!response.IsSuccessStatusCode) failure = code + " " + reason;
                    }
                }
            }
            catch (HttpRequestException e)
            {
                failure = e.InnerException is SocketException s && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.NoData)
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (OperationCanceledException)
            {
                failure = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
                lock (sync)
                {
                    inFlight--;
                    Monitor.PulseAll(sync);
                }
            }
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<(string name, byte[] contents, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();
        readonly Dictionary<string, string> formHeaders = new Dictionary<string, string>();
        readonly string boundary = "AskSteveFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            files.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        /// <summary>Content-Type of the body; other entries added here are sent as request headers too.</summary>
        public Dictionary<string, string> headers
        {
            get
            {
                formHeaders["Content-Type"] = files.Count > 0 ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
                return formHeaders;
            }
        }

        public byte[] data
        {
            get
            {
                if (files.Count == 0)
                {
                    var parts = fields.ConvertAll(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var body = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var f in fields)
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in files)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n");
                    body.Write(f.contents, 0, f.contents.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}

// The backend replacement server (a stand-in for the real Ask Steve backend): hosting, request context and Main.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    /// <summary>An error answer: <c>{"error":"…","code":N}</c> with an HTTP status (200 for application errors, API.md 1.9.4).</summary>
    public class ApiException : Exception
    {
        public readonly int Status, Code;
        public readonly JsonObject Extra;
        public ApiException(string message, int status = 200, int code = 400, JsonObject extra = null) : base(message)
        { Status = status; Code = code; Extra = extra; }
    }

    /// <summary>One request: its path arguments, parameters (form, then query), files and the caller.</summary>
    public class Ctx
    {
        public HttpContext Http;
        public Store S;
        public string[] Args = new string[0];
        public IFormCollection Form;
        public string Base;            // "http://host:port/", for absolute media URLs
        public Server Server;
        User me;

        public string P(string k)
        {
            if (Form != null && Form.TryGetValue(k, out var v) && v.Count > 0) return v[0];
            return Http.Request.Query.TryGetValue(k, out var q) && q.Count > 0 ? q[0] : null;
        }
        public string Req(string k, string what = null)
        {
            var v = P(k);
            if (string.IsNullOrWhiteSpace(v)) throw new ApiException((what ?? k.Replace('_', ' ')) + " is required.");
            return v.Trim();
        }
        public int Int(string k, int def = 0) => int.TryParse((P(k) ?? "").Trim(), out int i) ? i : def;
        public int ReqId(string k)
        {
            var v = Req(k);
            int comma = v.IndexOf(',');               // deep links send "<id>,<hash>"
            if (comma > 0) v = v.Substring(0, comma);
            if (!int.TryParse(v, out int id) || id <= 0) throw new ApiException("Invalid " + k.Replace('_', ' ') + ".");
            return id;
        }
        public string Arg(int i) => i < Args.Length ? Args[i] : null;
        public IFormFile File(string name) => Form?.Files.GetFile(name) is IFormFile f && f.Length > 0 ? f : null;

        /// <summary>The user of the access token (query, form or Bearer header); 401 "access_denied" otherwise (API.md 1.9.4).</summary>
        public User Me
        {
            get
            {
                if (me != null) return me;
                string tok = P("access_token");
                string h = Http.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(tok) && h != null && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) tok = h.Substring(7).Trim();
                me = S.UserByAccessToken(tok);
                // an expired (but issued) token is not a 401: the app answers other errors by refreshing it (J3)
                if (me == null && S.Tokens.Exists(t => t.Access == tok && t.AccessExpires < DateTime.UtcNow)) throw new ApiException("The access token has expired.", 419, 419);
                if (me == null) throw new ApiException("access_denied", 401, 401);
                return me;
            }
        }
        /// <summary>The caller when a valid token came with the request, else null (for public reads).</summary>
        public User MeOrNull { get { try { return Me; } catch (ApiException) { return null; } } }

        public string Url(string path) => string.IsNullOrEmpty(path) ? null : path.StartsWith("http") ? path : Base + path;
    }

    class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken t) => Task.CompletedTask;
        public Task StopAsync(CancellationToken t) => Task.CompletedTask;
    }

    /// <summary>The backend replacement server. Tests: <c>var s = new Server(); int port = s.Start(0); … s.Store …; s.Stop();</c></summary>
    public class Server
    {
        public Store Store { get; private set; }
        public string MinAppVersion { get; set; }
        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        WebApplication app;

        static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <param name="seedPath">seed.json; null = the one next to the program (or the copy built into it).</param>
        /// <param name="minAppVersion">oldest app version accepted by the version check; null/"" = any.</param>
        public Server(string seedPath = null, string minAppVersion = null)
        {
            Store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            MinAppVersion = minAppVersion ?? "";
        }

        /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (0 = a free port) and returns the port used.</summary>
        public int Start(int port = 0)
        {
            var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ApplicationName = typeof(Server).Assembly.GetName().Name });
            b.Logging.ClearProviders();
            b.Services.AddSingleton<IHostLifetime, QuietLifetime>();   // no console/signal hooks: the host process owns those
            b.WebHost.UseKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Limits.MaxRequestBodySize = 512L * 1024 * 1024;
            });
            app = b.Build();
            app.Run(Handle);
            app.StartAsync().GetAwaiter().GetResult();
            var addr = app.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) as Microsoft.AspNetCore.Hosting.Server.IServer;
            Port = new Uri(addr.Features.Get<IServerAddressesFeature>().Addresses.First()).Port;
            return Port;
        }

        public void Stop()
        {
            if (app == null) return;
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            app = null;
        }

        /// <summary>"/sytetra_api_v1/public//user/x/" → ["user","x"] (API.md 1.9.9).</summary>
        public static string[] Segments(string path)
        {
            var segs = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            if (segs.Count >= 2 && segs[0] == "sytetra_api_v1" && segs[1] == "public") segs.RemoveRange(0, 2);
            return segs.ToArray();
        }

        async Task Handle(HttpContext http)
        {
            var segs = Segments(http.Request.Path.Value);
            var method = http.Request.Method == "HEAD" ? "GET" : http.Request.Method;
            // Media: GET media/{id}/{name} serves the stored bytes.
            if (method == "GET" && segs.Length >= 2 && segs[0] == "media" && int.TryParse(segs[1], out int mid))
            {
                Media m;
                lock (Store.Sync) m = Store.MediaFiles.FirstOrDefault(x => x.Id == mid);
                if (m == null) { http.Response.StatusCode = 404; return; }
                http.Response.ContentType = m.ContentType;
                http.Response.ContentLength = m.Bytes.Length;
                await http.Response.Body.WriteAsync(m.Bytes);
                return;
            }
            // The root answers the app's internet reachability check (outside hosts are pointed here).
            if (method == "GET" && segs.Length == 0) { await http.Response.WriteAsJsonAsync(new { message = "OK" }); return; }
            int status = 200;
            JsonNode body;
            try
            {
                var ctx = new Ctx { Http = http, S = Store, Server = this, Base = "http://" + http.Request.Host.Value + "/" };
                if (http.Request.HasFormContentType) ctx.Form = await http.Request.ReadFormAsync();
                var handler = Routes.Find(method, segs, out ctx.Args);
                if (handler == null) throw new ApiException("Not found: " + method + " /" + string.Join("/", segs), 404, 404);
                lock (Store.Sync) body = handler(ctx);
            }
            catch (ApiException e)
            {
                status = e.Status;
                var o = new JsonObject { ["error"] = e.Message, ["code"] = e.Code };
                if (e.Extra != null) foreach (var kv in e.Extra.ToList()) { e.Extra.Remove(kv.Key); o[kv.Key] = kv.Value; }
                body = o;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is BadHttpRequestException)
            {
                status = 400;
                body = new JsonObject { ["error"] = "Bad request: " + e.Message, ["code"] = 400 };
            }
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(body == null ? "null" : body.ToJsonString(JsonOpts), Encoding.UTF8);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5080;
            string min = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("ASKSTEVE_MIN_APP_VERSION");
            var server = new Server(null, min);
            server.Start(port);
            Console.WriteLine("Ask Steve backend replacement listening on " + server.BaseUrl +
                (string.IsNullOrEmpty(server.MinAppVersion) ? "" : " (minimum app version " + server.MinAppVersion + ")"));
            var done = new ManualResetEventSlim();
            Action<PosixSignalContext> quit = ctx => { ctx.Cancel = true; done.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, quit))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, quit))
                done.Wait();
            server.Stop();
        }
    }
}

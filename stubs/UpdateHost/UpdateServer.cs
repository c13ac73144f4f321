// Stand-in for the program's update server. It is not that server: it listens on a base address
// on this machine (e.g. http://127.0.0.1:8085), holds the latest release its caller gives it in memory and answers
//   GET {base}/version            -> {"Version": "...", "DownloadUrl": "...", "HelpUrl": "..."}
//   GET {base}/download/setup.exe -> the installer bytes (Installer)
//   GET {base}/releasenotes       -> the release notes (ReleaseNotes, HTML)
// A release or installer it does not hold, and anything else, is 404.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UpdateHost
{
    public class UpdateServer
    {
        private readonly HttpListener _listener = new HttpListener();

        public string BaseUrl { get; }

        /// <summary>The latest release's version, e.g. "9.1.0.0"; none until the caller sets it.</summary>
        public string LatestVersion { get; set; }

        public byte[] Installer { get; set; }

        public string ReleaseNotes { get; set; } = "<html><body>Release notes</body></html>";

        private UpdateServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public static UpdateServer Start(string baseUrl)
        {
            var server = new UpdateServer(baseUrl);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                finally { context.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            string basePath = new Uri(BaseUrl).AbsolutePath.TrimEnd('/');
            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(basePath.Length);

            switch (path.ToLowerInvariant())
            {
                case "/version" when LatestVersion != null:
                    var version = new JObject
                    {
                        ["Version"] = LatestVersion,
                        ["DownloadUrl"] = BaseUrl + "/download/setup.exe",
                        ["HelpUrl"] = BaseUrl + "/releasenotes"
                    };
                    Write(context, "application/json", Encoding.UTF8.GetBytes(version.ToString()));
                    break;
                case "/download/setup.exe" when Installer != null:
                    Write(context, "application/octet-stream", Installer);
                    break;
                case "/releasenotes":
                    Write(context, "text/html", Encoding.UTF8.GetBytes(ReleaseNotes));
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        private static void Write(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

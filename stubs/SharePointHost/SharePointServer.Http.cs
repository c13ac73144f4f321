// The SharePoint stand-in's pages for a browser (the program's browser sign-in), not SharePoint's: once Listen is called it
// answers HTTP at the server's address on this machine. A page asked for without the sign-in cookie goes to the sign-in page
// ({base}/_login), which signs in the server's signed-in account (CurrentUser) with no password, sets the FedAuth cookie and
// goes back to that page; with the cookie, a page is the web at its address (its title). The clients read the server in process.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SharePointHost
{
    public partial class SharePointServer
    {
        private const string SignInPath = "/_login";
        private HttpListener _listener;
        private readonly HashSet<string> _signIns = new HashSet<string>();

        /// <summary>Starts answering HTTP at BaseUrl (its scheme, host and port).</summary>
        public SharePointServer Listen()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(new Uri(BaseUrl).GetLeftPart(UriPartial.Authority) + "/");
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { ctx.Response.StatusCode = 500; }
                finally { ctx.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string path = PathOf(ctx.Request.Url.AbsolutePath);
            string returnUrl = ctx.Request.QueryString["ReturnUrl"] ?? "/";
            if (path == SignInPath && ctx.Request.HttpMethod == "POST")
            {
                string token = Guid.NewGuid().ToString("N");
                lock (_signIns)
                    _signIns.Add(token);
                ctx.Response.AppendHeader("Set-Cookie", "FedAuth=" + token + "; path=/; HttpOnly");
                ctx.Response.Redirect(returnUrl.StartsWith("/") ? returnUrl : "/");
                return;
            }
            if (path == SignInPath)
            {
                Page(ctx, "Sign in", $"<form method=\"post\" action=\"{SignInPath}?ReturnUrl={Uri.EscapeDataString(returnUrl)}\"><p>{WebUtility.HtmlEncode(CurrentUser.Title ?? CurrentUser.LoginName)}</p><button type=\"submit\">Sign in</button></form>");
                return;
            }
            var cookie = ctx.Request.Cookies["FedAuth"];
            bool signedIn;
            lock (_signIns)
                signedIn = cookie != null && _signIns.Contains(cookie.Value);
            if (!signedIn)
            {
                ctx.Response.Redirect(SignInPath + "?ReturnUrl=" + Uri.EscapeDataString(ctx.Request.Url.PathAndQuery));
                return;
            }
            var web = GetWeb(path);
            Page(ctx, web.Title, "<h1>" + WebUtility.HtmlEncode(web.Title) + "</h1>");
        }

        private static void Page(HttpListenerContext ctx, string title, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes($"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body>{body}</body></html>");
            ctx.Response.ContentType = "text/html; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

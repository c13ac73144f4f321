/*
 * Runs the OAuth authorization code flow through the default browser. A local HttpListener takes
 * the app's redirect address, then the sign-in page opens, and only the first request that reaches
 * the listener is read for its code, error and state. The listener starts before the browser opens
 * so that the redirect cannot arrive before anyone is listening.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>
    /// The OAuth code flow in the default browser: listens on the app's redirect address, opens the
    /// sign-in page and waits for the service to send the browser back with the code.
    /// </summary>
    public static class CloudSignIn
    {
        /// <summary>How long the user has to sign in.</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(5);

        public static async Task<string> GetAuthorizationCode(CloudAppConfig config, string authorizeUrl, string state)
        {
            string prefix = config.RedirectUri.GetLeftPart(UriPartial.Path);
            if (!prefix.EndsWith("/")) prefix += "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Process.Start(new ProcessStartInfo(authorizeUrl) { UseShellExecute = true });
                var contextTask = listener.GetContextAsync();
                // If the delay wins, the method throws, and leaving the using block closes the
                // listener.
                if (await Task.WhenAny(contextTask, Task.Delay(Timeout)) != contextTask)
                    throw new TimeoutException("The sign-in was not completed in time.");
                var context = contextTask.Result;
                string code = context.Request.QueryString["code"];
                string error = context.Request.QueryString["error"];
                string returnedState = context.Request.QueryString["state"];
                // A null state skips the state check. An error, an empty code or a different state
                // all count as failure.
                bool ok = string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(code) && (state == null || state == returnedState);
                // The browser always gets a page, so the user sees the outcome even when the
                // method then throws.
                var page = Encoding.UTF8.GetBytes(ok ? "<html><body>Signed in. You can close this window.</body></html>" : "<html><body>Sign-in failed.</body></html>");
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
                if (!ok)
                    throw new InvalidOperationException(string.IsNullOrEmpty(error) ? "The sign-in did not return an authorization code." : "Sign-in failed: " + error);
                return code;
            }
        }
    }
}

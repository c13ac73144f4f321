using System;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Logger;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    /// <summary>Readies the in-app browsers (WebView2) the cloud sign-ins run in.</summary>
    public static class WebView2Helper
    {
        /// <summary>
        /// Creates the browser's environment (its data under the user's local application data) and
        /// waits until the control is ready; false (logged) when it could not be made.
        /// </summary>
        public static async Task<bool> CreateAndEnsureWebView2Environment(WebView2 webView, ISKLogger logger)
        {
            if (webView == null)
                return false;
            try
            {
                string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cyrenex", "WebView2");
                var environment = await CoreWebView2Environment.CreateAsync(null, dataFolder);
                await webView.EnsureCoreWebView2Async(environment);
                return true;
            }
            catch (Exception e)
            {
                logger?.LogException(e);
                return false;
            }
        }
    }
}

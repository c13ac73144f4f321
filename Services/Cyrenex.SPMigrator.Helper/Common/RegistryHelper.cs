using System;
using Cyrenex.SPMigrator.Helper.Logger;
using Microsoft.Win32;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>Checks of what is installed on this machine, read from the Windows registry.</summary>
    public static class RegistryHelper
    {
        // The Edge WebView2 runtime's client key (machine-wide, 32- or 64-bit view, or per user);
        // its "pv" value holds the installed version, missing or "0.0.0.0" when not installed.
        private const string WebView2ClientKey = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        /// <summary>True when the WebView2 runtime the in-app browsers need is installed.</summary>
        public static bool IsWebViewIsInstalled(ISKLogger logger)
        {
            try
            {
                foreach (var path in new[] { @"SOFTWARE\WOW6432Node\" + WebView2ClientKey, @"SOFTWARE\" + WebView2ClientKey })
                {
                    if (HasVersion(Registry.LocalMachine, path) || HasVersion(Registry.CurrentUser, path))
                        return true;
                }
            }
            catch (Exception e)
            {
                logger?.LogException(e);
            }
            return false;
        }

        private static bool HasVersion(RegistryKey root, string path)
        {
            using (var key = root.OpenSubKey(path))
            {
                var version = key?.GetValue("pv") as string;
                return !string.IsNullOrEmpty(version) && version != "0.0.0.0";
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    /// <summary>Cookie handling of the in-app browsers the cloud sign-ins run in.</summary>
    public static class CookiesHelper
    {
        /// <summary>Calls into the Windows internet settings (WinINet).</summary>
        public static class NativeMethods
        {
            private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
            private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

            [DllImport("wininet.dll", SetLastError = true)]
            private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, ref int lpBuffer, int dwBufferLength);

            /// <summary>
            /// Keeps this process's browser sessions from writing cookies to disk, so a sign-in does not
            /// outlive the session (the next sign-in asks for the account again). False when the
            /// setting could not be made (no WinINet on this system).
            /// </summary>
            public static bool SuppressCookiePersistence()
            {
                try
                {
                    int option = INTERNET_SUPPRESS_COOKIE_PERSIST;
                    return InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, ref option, sizeof(int));
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}

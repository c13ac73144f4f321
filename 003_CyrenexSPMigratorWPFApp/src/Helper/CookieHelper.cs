using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    /// <summary>
    /// The cookies the in-app browser (WinINet, the WebBrowser control's store) holds for a site:
    /// read into a CookieContainer after a sign-in, or deleted before a new one.
    /// </summary>
    public static class CookieHelper
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, int flags, IntPtr reserved);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetSetCookie(string url, string cookieName, string cookieData);

        /// <summary>The cookie header ("a=1; b=2") the store would send to uri (HttpOnly ones too); null when none.</summary>
        private static string GetCookieHeader(Uri uri)
        {
            int size = 0;
            if (!InternetGetCookieEx(uri.ToString(), null, null, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero)
                && Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER && size == 0)
                return null;
            if (size <= 0)
                return null;
            var data = new StringBuilder(size);
            return InternetGetCookieEx(uri.ToString(), null, data, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) ? data.ToString() : null;
        }

        /// <summary>The site's cookies in a container (for uri); null when the store holds none.</summary>
        public static CookieContainer GetUriCookieContainer(Uri uri)
        {
            string header = GetCookieHeader(uri);
            if (string.IsNullOrEmpty(header))
                return null;
            var container = new CookieContainer();
            // SetCookies reads a Set-Cookie list, whose cookies are comma separated.
            container.SetCookies(uri, header.Replace(';', ','));
            return container;
        }

        /// <summary>Expires every cookie the store holds for the site, so the next sign-in starts afresh.</summary>
        public static void DeleteCookies(Uri uri)
        {
            string header = GetCookieHeader(uri);
            if (string.IsNullOrEmpty(header))
                return;
            foreach (var pair in header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = pair.Split('=')[0].Trim();
                if (name.Length > 0)
                    InternetSetCookie(uri.ToString(), name, "deleted; expires=Thu, 01-Jan-1970 00:00:00 GMT");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;

namespace Cyrenex.SPMigrator.Helper
{
    public static partial class SKHelper
    {
        /// <summary>The domain a SharePoint Online site's sign-in cookies are set for: the site's host ("contoso.sharepoint.com").</summary>
        public static string GetCookieDomainForOnline(string siteUrl)
        {
            return Uri.TryCreate(siteUrl, UriKind.Absolute, out var uri) ? uri.Host : siteUrl;
        }

        /// <summary>
        /// Whether a browser sign-in to a tenant's SharePoint admin site (a "-admin." host) has
        /// landed on another page of that admin site: the admin center moves between its pages after
        /// sign-in, so the page shown need not contain the address signed in to.
        /// </summary>
        public static bool IsLoginUrlContainsNavSPAdminURL(string navigatedUrl, string loginUrl)
        {
            if (!Uri.TryCreate(navigatedUrl, UriKind.Absolute, out var navigated) || !Uri.TryCreate(loginUrl, UriKind.Absolute, out var login))
                return false;
            return login.Host.IndexOf("-admin.", StringComparison.OrdinalIgnoreCase) >= 0
                   && string.Equals(navigated.Host, login.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The cookies of a collection as a list (a connection keeps its cookies in a list).</summary>
        public static List<Cookie> ToList(this CookieCollection cookies)
        {
            var list = new List<Cookie>();
            if (cookies != null)
                foreach (Cookie cookie in cookies)
                    list.Add(cookie);
            return list;
        }
    }
}

using System;

namespace Cyrenex.SPMigrator.Helper
{
    public static partial class SKHelper
    {
        /// <summary>
        /// Whether two URLs name the same site: compared unescaped, without case and without a
        /// trailing '/'. A missing URL is the same as no other.
        /// </summary>
        public static bool IsSameUrl(string url, string otherUrl)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(otherUrl))
                return false;
            return string.Equals(Normalize(url), Normalize(otherUrl), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string url) => Uri.UnescapeDataString(url.Trim()).TrimEnd('/');

        /// <summary>
        /// The site part of an address typed or browsed to: without its query and fragment, without a
        /// page (an ".aspx" segment), the "_layouts"/"_vti_bin" pages or a library's "Forms" folder,
        /// and without a trailing '/' ("https://host/sites/a/SitePages/Home.aspx?x=1" gives
        /// "https://host/sites/a/SitePages"; the web itself is the server's answer, see SKWebService.GetCorrectSiteUrl).
        /// </summary>
        public static string TrimSiteURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            string trimmed = url.Trim().Split('#')[0].Split('?')[0];
            foreach (var marker in new[] { "/_layouts/", "/_vti_bin/", "/Forms/" })
            {
                int index = trimmed.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
                if (index > 0)
                    trimmed = trimmed.Substring(0, index);
            }
            int slash = trimmed.LastIndexOf('/');
            if (slash > 0 && trimmed.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) && trimmed.IndexOf("://", StringComparison.Ordinal) + 2 < slash)
                trimmed = trimmed.Substring(0, slash);
            return trimmed.TrimEnd('/');
        }

        /// <summary>The address with the query parameter set to value (replaced when present, added when not; value escaped).</summary>
        public static string UpdateQueryParameter(string url, string name, string value)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(name))
                return url;
            string fragment = string.Empty;
            int hash = url.IndexOf('#');
            if (hash >= 0)
            {
                fragment = url.Substring(hash);
                url = url.Substring(0, hash);
            }
            int question = url.IndexOf('?');
            string path = question >= 0 ? url.Substring(0, question) : url;
            var parts = new System.Collections.Generic.List<string>();
            bool replaced = false;
            string pair = name + "=" + Uri.EscapeDataString(value ?? string.Empty);
            if (question >= 0)
            {
                foreach (var part in url.Substring(question + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string key = Uri.UnescapeDataString(part.Split('=')[0]);
                    if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!replaced)
                            parts.Add(pair);
                        replaced = true;
                    }
                    else
                        parts.Add(part);
                }
            }
            if (!replaced)
                parts.Add(pair);
            return path + "?" + string.Join("&", parts) + fragment;
        }
    }
}

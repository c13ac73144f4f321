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
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Finds what a SharePoint request is about on the server it is sent to: the server is the one
    /// at the request's site URL, or at the connection's URL when the site URL is not absolute.
    /// </summary>
    internal static class SharePointRequest
    {
        public static SPWeb Web(Connection connection, string siteUrl)
        {
            string url = IsAbsolute(siteUrl) ? siteUrl
                : IsAbsolute(connection?.SiteUrl) ? connection.SiteUrl.TrimEnd('/') + "/" + (siteUrl ?? string.Empty).TrimStart('/')
                : connection?.RootSiteUrl;
            return SharePointServer.At(url).GetWeb(url);
        }

        private static bool IsAbsolute(string url) => !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http");

        /// <summary>The destination list: by its id, else by its URL or title. Throws when it does not exist.</summary>
        public static SPList List(SPWeb web, SKListOrLibrary list)
        {
            var found = (list.Id != Guid.Empty ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == list.Id) : null)
                        ?? web.GetListByUrl(list.Url) ?? web.GetListByUrl(list.Title);
            return found ?? throw new InvalidOperationException($"List '{list.Title ?? list.Id.ToString()}' does not exist at site {web.Url}.");
        }

        /// <summary>The folder or file at url in whichever list of the web holds it, or null.</summary>
        public static SPListItem ItemAt(SPWeb web, string url)
        {
            var list = web.GetListForUrl(url);
            return list?.GetItemByUrl(url);
        }

        public static SKListOrLibrary ToModel(SPList list)
        {
            return new SKListOrLibrary
            {
                Id = list.Id,
                Title = list.Title,
                Url = list.RootFolderUrl.Substring(list.Web.ServerRelativeUrl == "/" ? 1 : list.Web.ServerRelativeUrl.Length + 1),
                AbsoluteUrl = list.Web.Server.BaseUrl + list.RootFolderUrl,
                SiteUrl = list.Web.Url,
                DefaultViewUrl = list.DefaultViewUrl,
                BaseType = list.IsLibrary ? BaseType.DocumentLibrary : BaseType.GenericList,
                EnableVersioning = list.EnableVersioning,
                EnableMinorVersions = list.EnableMinorVersions,
                EnableModeration = list.EnableModeration,
                ForceCheckout = list.ForceCheckout,
                SPSiteObject = list.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                ItemCount = list.Items.Count
            };
        }

        /// <summary>
        /// Field values as the server stores them: a user field holds the login name of the user
        /// the value names (added when unknown), a date is kept as given.
        /// </summary>
        public static List<KeyValuePair<string, string>> ServerValues(SPList list, IEnumerable<SKListItemFieldInfo> values)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (var value in values ?? Enumerable.Empty<SKListItemFieldInfo>())
            {
                if (string.IsNullOrEmpty(value?.Name))
                    continue;
                var field = list.GetField(value.Name);
                string name = field?.InternalName ?? value.Name;
                string text = value.Value;
                if (field?.TypeAsString == "User" && !string.IsNullOrEmpty(text))
                    text = string.Join(",", text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => list.Web.Server.EnsurePrincipal(v.Trim(), false).LoginName));
                result.Add(new KeyValuePair<string, string>(name, text));
            }
            return result;
        }
    }
}

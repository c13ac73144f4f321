using System;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// Lists and site collections a scheduled job names by URL (a library or one of its folders,
    /// such as a channel's folder; a site collection's address).
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>
        /// The list or library holding url (its root folder, or a folder or file under it), in the
        /// deepest web of the server whose path starts url; null when no list holds it.
        /// </summary>
        public Task<SKListOrLibrary> GetListByUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return Task.FromResult<SKListOrLibrary>(null);
            var server = SharePointRequest.Web(Connection, SiteUrl).Server;
            string path = SharePointServer.PathOf(url).TrimEnd('/');
            SPWeb web;
            lock (server.SyncRoot)
                web = server.Webs.Where(w => w.ServerRelativeUrl == "/" || path.Equals(w.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                                             || path.StartsWith(w.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
                                 .OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
            var list = web?.GetListForUrl(path);
            return Task.FromResult(list == null ? null : SharePointRequest.ToModel(list));
        }

        /// <summary>
        /// The site collection at url (Item1 false and Item2 null when the server has no web there).
        /// The web application only narrows the server, which the URL already names.
        /// </summary>
        public Task<Tuple<bool, SKWeb>> GetSiteCollectionByUrl(Connection connection, string url, Resource webApplication)
        {
            var web = string.IsNullOrEmpty(url) ? null : SharePointServer.At(url).FindWeb(url);
            return Task.FromResult(Tuple.Create(web != null, web == null ? null : ToModel(web, true)));
        }

        /// <summary>
        /// The address of the default document library of the site at siteUrl (a team's site, whose
        /// channels keep their files there): its "Shared Documents" library, else its first library;
        /// null when the site has no library. The site is read through this provider's connection;
        /// microsoftConnection is the Microsoft 365 sign-in the site belongs to.
        /// </summary>
        public Task<string> GetSharePointSiteDocumentLibraryUrl(string siteUrl, MicrosoftConnection microsoftConnection)
        {
            var web = SharePointRequest.Web(Connection, string.IsNullOrEmpty(siteUrl) ? SiteUrl : siteUrl);
            SPList library;
            lock (web.Server.SyncRoot)
                library = web.Lists.Where(l => l.IsLibrary).OrderByDescending(l => l.RootFolderUrl.EndsWith("/Shared Documents", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return Task.FromResult(library == null ? null : web.Server.BaseUrl + library.RootFolderUrl);
        }
    }
}

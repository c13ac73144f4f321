/*
 * Finds a web by URL and lists the direct sub-webs of a web, converting them into the migrator's
 * web and resource models. IsDirectChild decides the parent-child relation from server-relative
 * URLs alone, and ToModel maps a server web onto SKWeb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>Reads webs from the SharePoint server the URL names.</summary>
    public class SKWebHelper : SharePointServiceBase, ISKWebHelper
    {
        public SKWebHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<SKWeb> GetWebByUrl(Connection connection, string webUrl)
        {
            // Web is used here only to reach the server for the URL. FindWeb then finds the web
            // itself, and null comes back when none matches.
            var server = Web(connection ?? MigrationConfig?.SourceConnection, webUrl).Server;
            var web = server.FindWeb(webUrl);
            return Task.FromResult(web == null ? null : ToModel(web));
        }

        public Task<List<Resource>> GetWebs(Connection connection, string webUrl)
        {
            var parent = Web(connection ?? MigrationConfig?.SourceConnection, webUrl);
            List<SPWeb> children;
            lock (parent.Server.SyncRoot)
                children = parent.Server.Webs.Where(w => w != parent && IsDirectChild(parent.ServerRelativeUrl, w.ServerRelativeUrl)).ToList();
            return Task.FromResult(children.Select(w => new Resource
            {
                ID = w.Id.ToString("d"),
                Name = w.Title,
                Url = w.Url,
                SiteUrl = w.Url,
                NodeType = SharePointSiteObject.Web
            }).ToList());
        }

        private static bool IsDirectChild(string parent, string child)
        {
            // The root '/' already ends in a slash, so no second one is added. For parent
            // '/sites/a', '/sites/a/b' is a direct child, while '/sites/a/b/c' and '/sites/ab' are
            // not.
            string prefix = parent == "/" ? "/" : parent + "/";
            return child.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && child.Length > prefix.Length
                   && child.IndexOf('/', prefix.Length) < 0;
        }

        /// <summary>
        /// SiteUrl is the server's base URL, not the web's own URL. IsRootWeb holds only when the
        /// server-relative URL is exactly '/'.
        /// </summary>
        internal static SKWeb ToModel(SPWeb web)
        {
            return new SKWeb
            {
                Id = web.Id.ToString("d"),
                Title = web.Title,
                Url = web.Url,
                ServerRelativeUrl = web.ServerRelativeUrl,
                SiteUrl = web.Server.BaseUrl,
                IsRootWeb = web.ServerRelativeUrl == "/"
            };
        }
    }
}

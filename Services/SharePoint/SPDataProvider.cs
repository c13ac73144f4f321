/*
 * Holds the connection and site URL that every part of this provider works from, and maps webs and
 * site collections into models. Each request resolves the web afresh through the Web property, and
 * most reads hold the server's SyncRoot lock. A site collection is recognised by path alone: a web
 * two segments under a parent in SiteCollectionParents or PersonalSitesParent. For the sites and
 * teams listings, the root web counts as one too. GetWebs uses the same path test to hide such
 * webs from a web's subsites.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// Reads a SharePoint site's content for the explorers and dialogs, through the connection and
    /// the run's factory it was made with. Requests go to the server at the site URL.
    /// A site collection is the root web or a web at /sites/name or /teams/name; a personal
    /// OneDrive site is a web at /personal/name.
    /// </summary>
    public partial class SPDataProvider : ISPDataProvider
    {
        /// <summary>
        /// These parents' direct children are site collections. SiteCollections also treats the
        /// first entry as the sign that the root web belongs in its result.
        /// </summary>
        private static readonly string[] SiteCollectionParents = { "sites", "teams" };
        private const string PersonalSitesParent = "personal";

        public Connection Connection { get; set; }

        protected IMigrationBaseFactory MigrationBaseFactory { get; }

        public SPDataProvider(Connection connection, string siteUrl, IMigrationBaseFactory migrationBaseFactory)
        {
            Connection = connection;
            // A null or empty siteUrl falls back to the connection's own site URL, or to null when
            // there is no connection.
            SiteUrl = string.IsNullOrEmpty(siteUrl) ? connection?.SiteUrl : siteUrl;
            MigrationBaseFactory = migrationBaseFactory;
        }

        public string SiteUrl { get; }

        /// <summary>The web at the provider's site URL.</summary>
        protected SPWeb Web => SharePointRequest.Web(Connection, SiteUrl);

        public List<SKWeb> GetWebs()
        {
            var web = Web;
            // Only direct children of this web are returned. Children that start site collections
            // of their own are left out.
            lock (web.Server.SyncRoot)
                return web.Server.Webs.Where(w => w.ParentWeb == web && !IsSiteCollectionRoot(w)).OrderBy(w => w.Title).Select(w => ToModel(w, false)).ToList();
        }

        public List<SKListBase> GetLists()
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // Url comes from SharePointRequest's list model, and ItemCount is read from the
                // list's items while the lock is held.
                return web.Lists.OrderBy(l => l.Title).Select(l => new SKListBase
                {
                    Id = l.Id,
                    Title = l.Title,
                    Url = SharePointRequest.ToModel(l).Url,
                    SiteUrl = web.Url,
                    SPSiteObject = l.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                    ItemCount = l.Items.Count
                }).ToList();
            }
        }

        /// <summary>The server the connection reaches is the farm's one web application.</summary>
        public List<SKWebApplication> GetWebAppList()
        {
            var server = Web.Server;
            // The root web supplies the web application's id and name, and the server's base URL
            // supplies its URL.
            var root = server.FindWeb("/");
            return new List<SKWebApplication> { new SKWebApplication { Id = root.Id.ToString("d"), Name = root.Title, Url = server.BaseUrl } };
        }

        public List<NameValueCollection> GetSiteCollectionList(Resource webApplication)
        {
            // The server is reached at the web application's URL when one is given, otherwise at
            // the provider's site URL; no connection is passed.
            var server = SharePointServer.At(webApplication?.Url ?? SiteUrl);
            return SiteCollections(server, SiteCollectionParents)
                .Select(w => new NameValueCollection { { "Id", w.Id.ToString("d") }, { "Url", w.Url }, { "Title", w.Title } })
                .ToList();
        }

        public SKWeb GetSiteCollection(string webApplicationId, NameValueCollection siteCollectionEntry)
        {
            // Only the entry's Url is read. A missing Url, or no web at that URL, gives null.
            string url = siteCollectionEntry?["Url"];
            if (string.IsNullOrEmpty(url))
                return null;
            var web = SharePointServer.At(url).FindWeb(url);
            return web == null ? null : ToModel(web, true);
        }

        public List<Resource> GetOnlineSiteCollection()
        {
            // Each site collection is mapped with isSiteCollection true, so every resource is
            // marked as a root web.
            return SiteCollections(Web.Server, SiteCollectionParents).Select(w => ModelConverter.ToResource(ToModel(w, true))).ToList();
        }

        public Task<List<Resource>> GetOneDriveResources(Connection connection)
        {
            // A given connection supplies the server, and its site URL when it has one. Otherwise
            // the provider's own connection and URL are used.
            var server = SharePointRequest.Web(connection ?? Connection, connection?.SiteUrl ?? SiteUrl).Server;
            // Each personal site is a web directly under /personal. The list is complete on
            // return, so it is wrapped in an already finished task.
            var drives = SiteCollections(server, new[] { PersonalSitesParent }).Where(w => w.ServerRelativeUrl != "/")
                .Select(w => ModelConverter.ToResource(ToModel(w, true))).ToList();
            return Task.FromResult(drives);
        }

        /// <summary>A web at /sites/name, /teams/name or /personal/name starts a site collection of its own.</summary>
        private static bool IsSiteCollectionRoot(SPWeb web)
        {
            // Example: /sites/hr/ trims to sites/hr, which has two segments and starts a site
            // collection. /sites/hr/team has three segments and is a subsite. / trims to a single
            // empty segment and is neither.
            var segments = web.ServerRelativeUrl.Trim('/').Split('/');
            return segments.Length == 2 && (SiteCollectionParents.Contains(segments[0], StringComparer.OrdinalIgnoreCase)
                                            || segments[0].Equals(PersonalSitesParent, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The server's root web (when parents name sites) and its webs one level under the given parent paths.</summary>
        private static List<SPWeb> SiteCollections(SharePointServer server, string[] parents)
        {
            lock (server.SyncRoot)
            {
                return server.Webs.Where(w =>
                {
                    var segments = w.ServerRelativeUrl.Trim('/').Split('/');
                    // The root web is included only when the parents contain sites, the first
                    // entry of SiteCollectionParents, so a personal-only lookup leaves it out.
                    if (w.ServerRelativeUrl == "/")
                        return parents != null && parents.Contains(SiteCollectionParents[0]);
                    return segments.Length == 2 && parents.Contains(segments[0], StringComparer.OrdinalIgnoreCase);
                }).OrderBy(w => w.ServerRelativeUrl).ToList();
            }
        }

        private static SKWeb ToModel(SPWeb web, bool isSiteCollection)
        {
            // Url and SiteUrl are both the web's own URL. IsRootWeb is set for callers listing
            // site collections and for the web at /.
            return new SKWeb
            {
                Id = web.Id.ToString("d"),
                Title = web.Title,
                Url = web.Url,
                ServerRelativeUrl = web.ServerRelativeUrl,
                SiteUrl = web.Url,
                IsRootWeb = isSiteCollection || web.ServerRelativeUrl == "/"
            };
        }

        /// <summary>
        /// The provider holds nothing to release; the method is virtual so a derived class can
        /// override it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}

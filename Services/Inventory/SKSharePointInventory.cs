/*
 * Walks webs and lists held by SharePointServer objects and hands each SPInventoryItem to the
 * run's MigrationConfigPackage. All three entry points end in InventoryWeb, which reports the
 * web's lists through InventoryList, then the web itself, and can recurse into sub-webs. A totals
 * model and a list of walked web URLs travel through the whole walk. Every read of a server's
 * webs, lists or items happens under that server's SyncRoot lock. The work is synchronous, so each
 * returned task is complete by the time the caller gets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// Lists what a SharePoint source holds as inventory rows: one row a web (its lists counted)
    /// and one row a list or library (its items counted, a library's file bytes summed). A web or
    /// list that is gone gets a failed row and the walk goes on.
    /// </summary>
    public class SKSharePointInventory : ISKSharePointInventory
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;

        public SKSharePointInventory(IMigrationBaseFactory migrationBaseFactory)
        {
            _migrationBaseFactory = migrationBaseFactory ?? throw new ArgumentNullException(nameof(migrationBaseFactory));
        }

        /// <summary>
        /// Read on every use, so rows go to whichever MigrationConfig the factory holds at that
        /// moment.
        /// </summary>
        private MigrationConfigPackage Config => _migrationBaseFactory.MigrationConfig;

        public async Task StartInventoryOnWebApplication(List<Resource> webApplications, ImportCopyOptionsMessage options)
        {
            // Totals and walked URLs are shared by all selected applications, so a web reachable
            // from two of them is listed once.
            var totals = new InventoryCommonModel();
            var processed = new List<string>();
            foreach (var application in webApplications ?? new List<Resource>())
            {
                // SiteUrl is preferred; Url serves only when SiteUrl is null.
                var server = SharePointServer.At(application.SiteUrl ?? application.Url);
                // Walking the root web with its sub-sites reaches every web the server holds.
                string rootUrl;
                // Webs[0] is taken as the server's root web; the lock guards the read of the Webs
                // collection.
                lock (server.SyncRoot)
                    rootUrl = server.Webs[0].Url;
                await StartInventoryForWebs(new List<Resource> { new Resource(SharePointSiteObject.Web) { SiteUrl = rootUrl } }, options, totals, processed, true);
            }
        }

        public Task StartInventoryForLists(List<Resource> lists, ImportCopyOptionsMessage options)
        {
            // Both are local to this call, so webs selected here are deduplicated only among
            // themselves.
            var totals = new InventoryCommonModel();
            var processed = new List<string>();
            foreach (var resource in lists ?? new List<Resource>())
            {
                Config.CancellationToken.ThrowIfCancellationRequested();
                // Any resource that is neither a list nor a library is handled as a web: its row
                // and its lists' rows, without sub-webs.
                if (resource.NodeType != SharePointSiteObject.List && resource.NodeType != SharePointSiteObject.Library)
                {
                    InventoryWeb(resource.SiteUrl ?? resource.Url, totals, processed, false);
                    continue;
                }
                // A resource without SiteUrl falls back to the run's current source web.
                string siteUrl = resource.SiteUrl ?? Config.CurrentSourceWeb?.SiteUrl;
                // FindWeb is tried with the trailing slash removed; GetWeb with the URL as given
                // is the fallback.
                var web = SharePointServer.At(siteUrl).FindWeb(siteUrl.TrimEnd('/')) ?? SharePointServer.At(siteUrl).GetWeb(siteUrl);
                SPList list;
                // An ID that parses as a GUID finds the list by ID; otherwise the resource's Url,
                // or its Name when Url is null, is used.
                lock (web.Server.SyncRoot)
                    list = Guid.TryParse(resource.ID, out var id) ? web.GetListById(id) : web.GetListByUrl(resource.Url ?? resource.Name);
                if (list == null)
                    Notify(new SPInventoryItem { Title = resource.Name, Url = resource.Url, SiteUrl = siteUrl, SPObject = resource.NodeType,
                        Status = ItemMigrationStatus.Failed, Details = $"The list '{resource.Name}' no longer exists in '{siteUrl}'." });
                else
                    InventoryList(list, totals);
            }
            return Task.CompletedTask;
        }

        public Task StartInventoryForWebs(List<Resource> webs, ImportCopyOptionsMessage options, InventoryCommonModel totals, List<string> processedWebs, bool includeSubWebs)
        {
            // Null arguments start fresh; passing the same instances across calls carries counts
            // and deduplication from one call to the next.
            totals = totals ?? new InventoryCommonModel();
            processedWebs = processedWebs ?? new List<string>();
            foreach (var resource in webs ?? new List<Resource>())
                InventoryWeb(resource.SiteUrl ?? resource.Url, totals, processedWebs, includeSubWebs);
            return Task.CompletedTask;
        }

        /// <summary>The web's row, then its lists' rows, then (includeSubWebs) its sub-sites'; a web already walked is passed by.</summary>
        private void InventoryWeb(string webUrl, InventoryCommonModel totals, List<string> processedWebs, bool includeSubWebs)
        {
            Config.CancellationToken.ThrowIfCancellationRequested();
            // Trailing slashes are dropped and the comparison ignores case, so a URL with and
            // without its final '/', or differing only in case, counts as one web.
            string key = (webUrl ?? string.Empty).TrimEnd('/');
            if (processedWebs.Contains(key, StringComparer.OrdinalIgnoreCase))
                return;
            // The key is added before the web is loaded, so a web that fails to load is not tried
            // again in the same walk.
            processedWebs.Add(key);
            SPWeb web;
            try
            {
                var server = SharePointServer.At(webUrl);
                // A URL with no path below the server maps to the server's first web; any other is
                // looked up with FindWeb.
                web = SharePointServer.PathOf(webUrl) == string.Empty ? server.Webs[0] : server.FindWeb(webUrl);
            }
            catch (Exception ex)
            {
                // A read error is logged and then treated like a missing web.
                Config.Logger?.LogException(ex, $"InventoryWeb: '{webUrl}' could not be read: ");
                web = null;
            }
            if (web == null)
            {
                // Neither the lists nor the sub-webs of a missing web are visited.
                Notify(new SPInventoryItem { Url = webUrl, SiteUrl = webUrl, SPObject = SharePointSiteObject.Web, Status = ItemMigrationStatus.Failed,
                    Details = $"The web '{webUrl}' no longer exists." });
                return;
            }
            List<SPList> lists;
            List<SPWeb> subWebs;
            bool unique;
            lock (web.Server.SyncRoot)
            {
                // Lists and sub-webs are copied out with ToList under the lock, so the rest of the
                // walk, including recursive calls that lock again, works on snapshots.
                lists = web.Lists.ToList();
                // Only direct children match ParentWeb; deeper levels are reached by the recursion
                // below.
                subWebs = web.Server.Webs.Where(w => w != web && w.ParentWeb == web).ToList();
                unique = web.HasUniqueRoleAssignments;
            }
            // A web row's ItemCount is its number of lists, not of items.
            var webRow = new SPInventoryItem { Title = web.Title, Url = web.Url, SiteUrl = web.Url, SPObject = SharePointSiteObject.Web, ItemCount = lists.Count,
                HasUniquePermissions = unique, Status = ItemMigrationStatus.Success };
            totals.WebCount++;
            // The web's Size is the sum of its lists' file bytes; each list's row is reported
            // here, before the web's own row.
            foreach (var list in lists)
                webRow.Size += InventoryList(list, totals);
            Notify(webRow);
            // Depth first: each sub-web's whole subtree is walked before its next sibling.
            if (includeSubWebs)
                foreach (var subWeb in subWebs)
                    InventoryWeb(subWeb.Url, totals, processedWebs, true);
        }

        /// <summary>The list's row; returns its file bytes.</summary>
        private double InventoryList(SPList list, InventoryCommonModel totals)
        {
            Config.CancellationToken.ThrowIfCancellationRequested();
            SPInventoryItem row;
            // ItemCount counts every item, folders included; Size adds only items with file
            // content. A library holding a folder and two files of 100 and 250 bytes gives
            // ItemCount 3 and Size 350. HasUniquePermissions is true when any item has its own
            // role assignments.
            lock (list.Web.Server.SyncRoot)
            {
                row = new SPInventoryItem
                {
                    Title = list.Title,
                    Url = list.Web.Server.BaseUrl + list.RootFolderUrl,
                    SiteUrl = list.Web.Url,
                    SPObject = list.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                    ItemCount = list.Items.Count,
                    Size = list.Items.Where(i => i.File?.Content != null).Sum(i => (double)i.File.Content.Length),
                    HasUniquePermissions = list.Items.Any(i => i.HasUniqueRoleAssignments),
                    Status = ItemMigrationStatus.Success
                };
            }
            // The totals are plain counters owned by the caller and are updated outside the lock.
            totals.ListCount++;
            totals.ItemCount += row.ItemCount;
            totals.Size += row.Size;
            Notify(row);
            // Returned so InventoryWeb can add it to the web row's Size.
            return row.Size;
        }

        private void Notify(SPInventoryItem row)
        {
            Config.NotifySPInventoryItem(row);
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

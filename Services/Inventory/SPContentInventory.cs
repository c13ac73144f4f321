/*
 * Resolves one list on a SharePointServer web, then reports one SPInventoryItem per requested item
 * ID through the run's configuration. StartInventoryOnContent looks the list up once and each ID
 * once; Row builds the row for a found item. Reads of the server's list and item collections
 * happen under its SyncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// Lists the chosen items of one list or library as inventory rows: a file (its bytes), a folder
    /// (the items below it counted, their bytes summed) or a list item.
    /// </summary>
    public class SPContentInventory : ISPContentInventory
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;

        public SPContentInventory(IMigrationBaseFactory migrationBaseFactory)
        {
            _migrationBaseFactory = migrationBaseFactory ?? throw new ArgumentNullException(nameof(migrationBaseFactory));
        }

        private MigrationConfigPackage Config => _migrationBaseFactory.MigrationConfig;

        public Task StartInventoryOnContent(List<string> itemIds, Resource list, string siteUrl, SharePointSiteObject nodeType, string viewId, ImportCopyOptionsMessage options)
        {
            // Site URL precedence: the argument, then the list resource's SiteUrl, then the run's
            // current source web.
            siteUrl = siteUrl ?? list?.SiteUrl ?? Config.CurrentSourceWeb?.SiteUrl;
            var server = SharePointServer.At(siteUrl);
            var web = server.FindWeb(siteUrl.TrimEnd('/')) ?? server.GetWeb(siteUrl);
            SPList spList;
            // An ID that parses as a GUID finds the list by ID; otherwise the resource's Url, or
            // its Name, is used.
            lock (server.SyncRoot)
                spList = Guid.TryParse(list?.ID, out var listId) ? web.GetListById(listId) : web.GetListByUrl(list?.Url ?? list?.Name);
            foreach (var itemId in itemIds ?? new List<string>())
            {
                Config.CancellationToken.ThrowIfCancellationRequested();
                SPListItem item = null;
                // When the list was not found or the ID is not an integer, item stays null and the
                // ID gets a Failed row.
                if (spList != null && int.TryParse(itemId, out var id))
                    lock (server.SyncRoot)
                        item = spList.GetItemById(id);
                if (item == null)
                {
                    // nodeType only types these Failed rows.
                    Config.NotifySPInventoryItem(new SPInventoryItem { Title = itemId, SiteUrl = siteUrl, SPObject = nodeType, Status = ItemMigrationStatus.Failed,
                        Details = $"The item '{itemId}' no longer exists in '{list?.Name}'." });
                    continue;
                }
                Config.NotifySPInventoryItem(Row(item, siteUrl));
            }
            return Task.CompletedTask;
        }

        private static SPInventoryItem Row(SPListItem item, string siteUrl)
        {
            // For a folder at /lib/A, items at /lib/A/x (10 bytes), /lib/A/B and /lib/A/B/y (5
            // bytes) all match, giving ItemCount 3 and Size 15. An item at /lib/AB/z does not
            // match, because '/' is appended to the prefix; the comparison ignores case.
            lock (item.List.Web.Server.SyncRoot)
            {
                // A folder counts and sums the items below it; a file or list item counts itself.
                var content = item.IsFolder
                    ? item.List.Items.Where(i => i != item && i.ServerRelativeUrl != null
                                                 && i.ServerRelativeUrl.StartsWith(item.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)).ToList()
                    : new List<SPListItem> { item };
                // The type is Folder, else File when the item has a file, else ListItem; a file
                // row counts 1 with its bytes, a list item without a file counts 1 with Size 0.
                return new SPInventoryItem
                {
                    Title = item.Name,
                    Url = item.ServerRelativeUrl == null ? null : item.List.Web.Server.BaseUrl + item.ServerRelativeUrl,
                    SiteUrl = siteUrl,
                    SPObject = item.IsFolder ? SharePointSiteObject.Folder : item.File != null ? SharePointSiteObject.File : SharePointSiteObject.ListItem,
                    ItemCount = content.Count,
                    Size = content.Where(i => i.File?.Content != null).Sum(i => (double)i.File.Content.Length),
                    HasUniquePermissions = item.HasUniqueRoleAssignments,
                    Status = ItemMigrationStatus.Success
                };
            }
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

/*
 * Confirms, for each source item ID, that the item has a counterpart in the destination list, and
 * sends one Read row per source item found. The source and destination lists are resolved once.
 * Items with a URL are matched by their path below the list root, and items without one by an
 * equal Title among the destination items that also have no URL. The work runs synchronously, so
 * the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>Finds each copied source item in the destination list and reports whether it is there.</summary>
    public class SKContentPostMigrator : SKMigratorBase, ISKContentPostMigrator
    {
        public SKContentPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartPostMigrationCheckForContent(List<string> srcItemIds, List<string> destItemIds, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId, string destViewId)
        {
            var config = OMigrationConfigPackage;
            // FindList throws when either list can't be found, so the whole check stops before any
            // row is sent.
            var source = FindList(SharePointRequest.Web(config.SourceConnection, srcSiteUrl), srcList);
            var target = FindList(SharePointRequest.Web(config.DestinationConnection, destSiteUrl), destList);
            var destIds = new HashSet<string>(destItemIds ?? new List<string>());
            foreach (var id in srcItemIds ?? new List<string>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                // IDs that are not numbers, or that match no source item, are skipped without a
                // row.
                var item = int.TryParse(id, out int n) ? source.GetItemById(n) : null;
                if (item == null)
                    continue;
                SPListItem copy;
                lock (target.Web.Server.SyncRoot)
                    copy = item.ServerRelativeUrl != null
                        ? target.GetItemByUrl(target.RootFolderUrl + item.ServerRelativeUrl.Substring(source.RootFolderUrl.Length))
                        : target.Items.FirstOrDefault(i => i.ServerRelativeUrl == null && (destIds.Count == 0 || destIds.Contains(i.Id.ToString()))
                                                            && i.Values.TryGetValue("Title", out var t) && item.Values.TryGetValue("Title", out var s) && t == s);
                var kind = item.IsFolder ? SharePointSiteObject.Folder : item.File != null ? SharePointSiteObject.File : SharePointSiteObject.ListItem;
                var row = MigrationHelper.CreateItemDetails(item.Name, kind.ToString(), kind, config, srcSiteUrl, destSiteUrl, sourceObjectId: source.Id,
                    destinationObjectId: target.Id, sourceObjectPath: item.ServerRelativeUrl, sourceItemId: id);
                row.Action = MigrateAction.Read;
                if (copy == null)
                    MigrationHelper.ItemErrorStatusInitializer(row, $"'{item.Name}' is not in '{target.Title}'.");
                else
                {
                    row.DestinationPath = copy.ServerRelativeUrl;
                    MigrationHelper.ItemSuccessInitializer(row, $"'{item.Name}' is in '{target.Title}'.");
                }
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }

        private static SPList FindList(SPWeb web, Resource list)
        {
            // A list ID is searched across every web on the web's server, then the URL (or the
            // name) in the given web; if both fail, the lookup throws.
            return (Guid.TryParse(list?.ID, out var id) ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == id) : null)
                   ?? web.GetListByUrl(list?.Url ?? list?.Name)
                   ?? throw new InvalidOperationException($"The list '{list?.Name}' does not exist at {web.Url}.");
        }
    }
}

/*
 * Previews a content copy between two lists. The selected ids are resolved in the source list,
 * every item under a selected folder is added, and each resulting item gets one report row. The
 * lists are found by id across the server or by URL. The shared server state is read only under
 * its SyncRoot lock, and the loop then works on what was read there. A row fails when a required
 * destination column would stay empty, warns when the destination path already holds an item, and
 * is ready otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Tells, item by item, what a content copy would do, without writing anything.</summary>
    public class SKListItemPreMigrator : SKMigratorBase, ISKListItemPreMigrator
    {
        public SKListItemPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartPreMigrationCheckForContent(List<string> itemIds, Resource srcList, Resource destList, string srcSiteUrl, string destSiteUrl,
            ContentMigrationTemplateMessage template, string srcViewId)
        {
            var config = OMigrationConfigPackage;
            // FindList throws when a list is missing; because that happens before the loop, the
            // method fails with no rows sent.
            var source = FindList(SharePointRequest.Web(config.SourceConnection, srcSiteUrl), srcList);
            var target = FindList(SharePointRequest.Web(config.DestinationConnection, destSiteUrl), destList);
            // Only SkipItem changes the warning text below; with no template, the copy is reported
            // as replacing.
            var behaviour = template?.SilentModeActionBehaviour?.ItemExisitsCopyBehaviour ?? ItemExistsCopyBehaviour.ReplaceItem;
            List<SPListItem> items;
            List<SPField> required;
            // The items, the folder expansion and the required fields are all read while the
            // server lock is held, and rows are built after it is released.
            lock (source.Web.Server.SyncRoot)
            {
                // Ids that do not parse as integers, or for which GetItemById returns null, are
                // dropped without a row. Example: ids "3", "x" and "99", with only item 3 present,
                // give one item.
                var selected = (itemIds ?? new List<string>()).Select(id => int.TryParse(id, out int n) ? source.GetItemById(n) : null).Where(i => i != null).ToList();
                // A folder at /Lists/Docs/A brings in every source item whose URL starts with
                // /Lists/Docs/A/ at any depth; the trailing slash keeps /Lists/Docs/AB out.
                items = selected.Concat(selected.Where(i => i.IsFolder).SelectMany(f => source.Items.Where(i => i.ServerRelativeUrl != null
                    && i.ServerRelativeUrl.StartsWith(f.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)))).Distinct().ToList();
                // Only required columns not inherited from the base type are tested against the
                // item's values.
                required = target.Fields.Where(f => f.Required && !f.FromBaseType).ToList();
            }
            foreach (var item in items)
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                var kind = item.IsFolder ? SharePointSiteObject.Folder : item.File != null ? SharePointSiteObject.File : SharePointSiteObject.ListItem;
                // The source root folder prefix is swapped for the target's. Example: source root
                // /sites/a/Docs, item /sites/a/Docs/A/f.txt and target root /sites/b/Lib give
                // /sites/b/Lib/A/f.txt.
                string destPath = item.ServerRelativeUrl == null ? null : target.RootFolderUrl + item.ServerRelativeUrl.Substring(source.RootFolderUrl.Length);
                var row = MigrationHelper.CreateItemDetails(item.Name, kind.ToString(), kind, config, srcSiteUrl, destSiteUrl, sourceObjectId: source.Id,
                    destinationObjectId: target.Id, sourceObjectPath: item.ServerRelativeUrl, destinationObjectPath: destPath, sourceItemId: item.Id.ToString());
                row.Action = MigrateAction.Read;
                // A required destination column the source cannot fill (no source column of that name with a value).
                var empty = item.IsFolder ? new List<string>() : required.Where(f => !item.Values.TryGetValue(f.InternalName, out var v) || string.IsNullOrEmpty(v)).Select(f => f.Title).ToList();
                // Folders are never tested for required values, and an empty required column comes
                // before the existence warning.
                if (empty.Count > 0)
                    MigrationHelper.ItemErrorStatusInitializer(row, $"The required column(s) '{string.Join("', '", empty)}' would stay empty.");
                else if (destPath != null && target.GetItemByUrl(destPath) != null)
                    MigrationHelper.ItemWarningInitializer(row, item.IsFolder ? "The folder exists in the destination; its content will be merged."
                        : behaviour == ItemExistsCopyBehaviour.SkipItem ? "The item exists in the destination and will be skipped."
                        : "The item exists in the destination and will be replaced.");
                else
                    MigrationHelper.ItemSuccessInitializer(row, "Ready to copy.");
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// An id that parses as a Guid is searched in every web on the server, not only in web.
        /// Failing that, the list is looked up on web by URL, or by name when the URL is null, and
        /// the method throws when neither is found.
        /// </summary>
        private static SPList FindList(SPWeb web, Resource list)
        {
            return (Guid.TryParse(list?.ID, out var id) ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == id) : null)
                   ?? web.GetListByUrl(list?.Url ?? list?.Name)
                   ?? throw new InvalidOperationException($"The list '{list?.Name}' does not exist at {web.Url}.");
        }
    }
}

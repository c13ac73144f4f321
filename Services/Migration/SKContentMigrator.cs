using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies items of a SharePoint list or library into another: folders first (parents before
    /// children), then files with their versions and plain items with their values. Every item
    /// gets a report row. The content options hold: the date-range and CAML filters choose the
    /// items, the version limit the versions a file brings, the content type mapping the content
    /// type a copied item takes, and the item-exists choice what happens to an item the
    /// destination has.
    /// </summary>
    public class SKContentMigrator : SKMigratorBase, ISKContentMigrator
    {
        /// <summary>Values the server keeps itself; they are never copied as column values.</summary>
        private static readonly string[] ServerFields = { "ID", "FileRef", "FileLeafRef", "Created", "Modified", "Author", "Editor" };

        /// <summary>Time stamps and people written after the copy, so the copy keeps the source's.</summary>
        private static readonly string[] StampFields = { "Created", "Modified", "Author", "Editor" };

        public SKContentMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartContentMigration(List<string> itemIds, ContentMigrationTemplateMessage template, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var srcWeb = SharePointRequest.Web(config.SourceConnection, srcSiteUrl);
                var destWeb = SharePointRequest.Web(config.DestinationConnection, destSiteUrl);
                var source = FindList(srcWeb, srcList) ?? throw new InvalidOperationException($"The source list '{srcList?.Name}' does not exist at {srcSiteUrl}.");
                var target = FindList(destWeb, destList) ?? throw new InvalidOperationException($"The destination list '{destList?.Name}' does not exist at {destSiteUrl}.");
                var destModel = SharePointRequest.ToModel(target);

                // A selected folder brings everything under it; folders go first, shallowest first,
                // so each parent exists before its children.
                List<SPListItem> items;
                lock (srcWeb.Server.SyncRoot)
                {
                    var selected = (itemIds ?? new List<string>()).Select(id => int.TryParse(id, out int n) ? source.GetItemById(n) : null).Where(i => i != null).ToList();
                    items = selected.Concat(selected.Where(i => i.IsFolder).SelectMany(f => source.Items.Where(i => i.ServerRelativeUrl != null
                            && i.ServerRelativeUrl.StartsWith(f.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))))
                        .Distinct()
                        .OrderBy(i => i.IsFolder ? 0 : 1).ThenBy(i => Depth(i.ServerRelativeUrl)).ThenBy(i => i.Id)
                        .ToList();
                }
                // The filters choose among the items (folders are always kept, so the chosen items have their place).
                items = Filter(items, source, template);
                // The destination's plain items are read once, before the copy, so the items this run writes never count as existing.
                List<SPListItem> destItems;
                lock (destWeb.Server.SyncRoot)
                    destItems = target.Items.Where(i => !i.IsFolder && i.File == null).ToList();

                foreach (var item in items)
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    await CopyItem(item, source, target, destModel, srcSiteUrl, destSiteUrl, template, destItems);
                }
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying content", ex);
                throw;
            }
        }

        private async Task CopyItem(SPListItem item, SPList source, SPList target, SKListOrLibrary destModel, string srcSiteUrl, string destSiteUrl,
            ContentMigrationTemplateMessage template, List<SPListItem> destItems)
        {
            var config = OMigrationConfigPackage;
            var kind = item.IsFolder ? SharePointSiteObject.Folder : item.File != null ? SharePointSiteObject.File : SharePointSiteObject.ListItem;
            string destPath = item.ServerRelativeUrl == null ? null : target.RootFolderUrl + item.ServerRelativeUrl.Substring(source.RootFolderUrl.Length);
            var row = MigrationHelper.CreateItemDetails(item.Name, kind == SharePointSiteObject.ListItem ? "List Item" : kind.ToString(), kind, config, srcSiteUrl, destSiteUrl,
                sourceObjectId: source.Id, destinationObjectId: target.Id, sourceObjectPath: item.ServerRelativeUrl ?? source.RootFolderUrl + "/" + item.Id,
                destinationObjectPath: destPath, sourceItemId: item.Id.ToString());
            config.NotifyItemTransferred(row);
            try
            {
                var behaviour = template?.SilentModeActionBehaviour?.ItemExisitsCopyBehaviour ?? ItemExistsCopyBehaviour.ReplaceItem;
                var existing = destPath != null ? target.GetItemByUrl(destPath) : FindExistingItem(item, destItems, template?.BehaviourColumn);
                // A file copied onto an existing one as a new version of it brings its current content only.
                bool latestOnly = false;
                if (!item.IsFolder && existing != null)
                {
                    switch (behaviour)
                    {
                        case ItemExistsCopyBehaviour.SkipItem:
                        case ItemExistsCopyBehaviour.DoNothing:
                            MigrationHelper.ItemSkipInitializer(item.Name, kind, target.Title, row);
                            return;
                        // Only a source changed after the existing item is copied.
                        case ItemExistsCopyBehaviour.SKIP_MERGE:
                            if (Stamp(item, "Modified") <= Stamp(existing, "Modified"))
                            {
                                MigrationHelper.ItemSkipInitializer(item.Name, kind, target.Title, row);
                                return;
                            }
                            break;
                        // Only an item nobody changed at the destination after the source's last change is overwritten.
                        case ItemExistsCopyBehaviour.OverwriteUnchanged:
                            if (Stamp(existing, "Modified") > Stamp(item, "Modified"))
                            {
                                MigrationHelper.ItemSkipInitializer(item.Name, kind, target.Title, row);
                                return;
                            }
                            break;
                        // The existing item goes and the source is copied afresh.
                        case ItemExistsCopyBehaviour.ReplaceItem:
                            target.DeleteItem(existing.Id);
                            existing = null;
                            break;
                        // The existing item stays; the source is written beside it under the next free numbered name.
                        case ItemExistsCopyBehaviour.KeepBoth:
                        case ItemExistsCopyBehaviour.RenameNew:
                        case ItemExistsCopyBehaviour.CreateCopyOfFile:
                            destPath = destPath == null ? null : FreeName(target, destPath);
                            existing = null;
                            break;
                        // Copied without looking: a plain item is added again (a file gets its versions on top).
                        case ItemExistsCopyBehaviour.FORCECOPY:
                            if (item.File == null)
                                existing = null;
                            break;
                        case ItemExistsCopyBehaviour.UpdateVersion:
                        case ItemExistsCopyBehaviour.CopyMinorVersion:
                            latestOnly = true;
                            break;
                    }
                }
                int destId;
                if (item.IsFolder)
                {
                    // Folders merge: an existing folder is kept and its content copied into it.
                    destId = existing?.Id ?? await CreateFolder(target, destModel, destPath, destSiteUrl);
                    if (destId == 0)
                        throw new InvalidOperationException($"The folder '{destPath}' could not be created.");
                    if (existing != null)
                    {
                        MigrationHelper.ItemSkipInitializer(item.Name, kind, target.Title, row);
                        return;
                    }
                }
                else if (item.File != null)
                    destId = CopyFile(item, target, destPath, latestOnly ? 0 : template?.IsLimitEnabled == true ? template.Versions : -1);
                else
                {
                    using (var itemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>())
                        destId = await itemMigrator.CreateOrUpdateItem(config.DestinationConnection, destSiteUrl, destModel, ColumnValues(item, source, target, template), existing?.Id ?? 0);
                }

                // Column values (for files and folders) and the source's people and time stamps.
                var destItem = target.GetItemById(destId);
                var values = (item.File != null || item.IsFolder ? ColumnValues(item, source, target, template) : new List<SKListItemFieldInfo>())
                    .Concat(StampFields.Where(f => item.Values.ContainsKey(f)).Select(f => new SKListItemFieldInfo { Name = f, Value = item.Values[f] })).ToList();
                string contentTypeId = MappedContentTypeId(item, source, target, template);
                if (contentTypeId != null)
                    values.Add(new SKListItemFieldInfo { Name = "ContentTypeId", Value = contentTypeId });
                destItem.SetValues(SharePointRequest.ServerValues(target, values));

                if (template?.IsUniquePermissions == true && item.HasUniqueRoleAssignments)
                    await CopyPermissions(item, destModel, destId, destPath);

                if (item.File?.Content != null)
                {
                    row.Size = item.File.Content.Length;
                    config.SetItemSize(row.Size);
                }
                row.Action = existing != null ? MigrateAction.UPDATE : MigrateAction.ADD;
                MigrationHelper.ItemSuccessInitializer(row);
            }
            catch (OperationCanceledException)
            {
                MigrationHelper.ItemAbortStatusInitializer(row);
                throw;
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex, $"CopyItem: While copying '{item.Name}' to '{target.Title}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            finally
            {
                config.NotifyItemTransferred(row, SaveMode.Append);
            }
        }

        /// <summary>Creates the folder, and any missing folder above it; returns its item id (0 on failure).</summary>
        private async Task<int> CreateFolder(SPList target, SKListOrLibrary destModel, string destPath, string destSiteUrl)
        {
            string parent = destPath.Substring(0, destPath.LastIndexOf('/'));
            if (!target.FolderExists(parent) && await CreateFolder(target, destModel, parent, destSiteUrl) == 0)
                return 0;
            using (var folderMigrator = MigrationBaseFactory.GetInstance<ISKListFolderMigrator>())
                return await folderMigrator.CreateOrUpdateFolder(new List<SKListItemFieldInfo>(), destModel, destPath.Substring(destPath.LastIndexOf('/') + 1), parent, 0, destSiteUrl);
        }

        /// <summary>
        /// Saves each source version's content in order (so the history is kept), creating missing
        /// folders above; an existing file gets the versions added on top of its own. With a
        /// version limit only the last that many versions are saved (0: the current content alone,
        /// below 0: every version).
        /// </summary>
        private int CopyFile(SPListItem item, SPList target, string destPath, int versionLimit)
        {
            string parent = destPath.Substring(0, destPath.LastIndexOf('/'));
            if (!target.FolderExists(parent))
                CreateFolder(target, SharePointRequest.ToModel(target), parent, target.Web.Url).GetAwaiter().GetResult();
            List<SPItemVersion> versions;
            lock (item.List.Web.Server.SyncRoot)
                versions = item.Versions.ToList();
            if (versionLimit >= 0)
                versions = versions.Skip(Math.Max(0, versions.Count - versionLimit)).ToList();
            SPListItem saved = null;
            foreach (var version in versions.Where(v => v.Content != null))
            {
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                saved = target.SaveFile(destPath, version.Content, version.Comment);
            }
            if (saved == null || !ReferenceEquals(saved.File.Content, item.File.Content))
                saved = target.SaveFile(destPath, item.File.Content, null);
            return saved.Id;
        }

        /// <summary>
        /// The values of the columns the destination has: a mapped column takes the value of its
        /// mapped source column, any other the source value of the column with its name.
        /// </summary>
        private static List<SKListItemFieldInfo> ColumnValues(SPListItem item, SPList source, SPList target, ContentMigrationTemplateMessage template)
        {
            var values = new List<SKListItemFieldInfo>();
            foreach (var field in target.Fields.Where(f => !ServerFields.Contains(f.InternalName, StringComparer.OrdinalIgnoreCase)))
            {
                var mapping = template?.ColumnMappings?.FirstOrDefault(m => m.DestField != null
                    && (field.InternalName.Equals(m.DestField.InternalName, StringComparison.OrdinalIgnoreCase) || string.Equals(field.Title, m.DestField.DisplayName, StringComparison.OrdinalIgnoreCase)));
                var srcField = mapping?.MappedSourceFields?.Select(s => source.GetField(s.InternalName ?? s.DisplayName)).FirstOrDefault(f => f != null)
                               ?? source.GetField(field.InternalName);
                if (srcField != null && item.Values.TryGetValue(srcField.InternalName, out var value))
                    values.Add(new SKListItemFieldInfo { Name = field.InternalName, Value = value });
            }
            return values;
        }

        /// <summary>
        /// A plain item the destination had before the copy: the one with the same value in the behaviour column (Title
        /// when none is set) and the created time, as the connector's CheckIsItemExitsUsingDestItems tells them apart.
        /// </summary>
        private static SPListItem FindExistingItem(SPListItem item, List<SPListItem> destItems, string behaviourColumn)
        {
            behaviourColumn = string.IsNullOrEmpty(behaviourColumn) ? "Title" : behaviourColumn;
            if (!item.Values.TryGetValue(behaviourColumn, out var value))
                return null;
            return destItems.FirstOrDefault(i => i.Values.TryGetValue(behaviourColumn, out var v) && v == value
                && Stamp(item, "Created") - Stamp(i, "Created") < TimeSpan.FromSeconds(1));
        }

        private async Task CopyPermissions(SPListItem item, SKListOrLibrary destModel, int destId, string destPath)
        {
            List<PermissionInfo> permissions;
            lock (item.List.Web.Server.SyncRoot)
                permissions = item.RoleAssignments.Select(a => new PermissionInfo
                {
                    Name = a.Principal.Title,
                    LoginName = a.Principal.LoginName,
                    Email = a.Principal.Email,
                    PermissionLevels = string.Join(",", a.Roles),
                    PrincipalType = a.Principal.IsGroup ? PrincipalType.Group : PrincipalType.User
                }).ToList();
            using (var permissionMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>())
                await permissionMigrator.MigrateItemPermission(destModel, permissions, destId, item.Name, item.ServerRelativeUrl, destPath, false);
        }

        private static SPList FindList(SPWeb web, Resource list)
        {
            if (list == null)
                return null;
            return (Guid.TryParse(list.ID, out var id) ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == id) : null)
                   ?? web.GetListByUrl(list.Url) ?? web.GetListByUrl(list.Name);
        }

        private static int Depth(string url) => url?.Count(c => c == '/') ?? 0;

        /// <summary>
        /// The items the options' filters let through: with a CAML filter the items the query
        /// finds, with a date range those whose Created (or Modified) date lies in it, both ends
        /// included. Folders always pass.
        /// </summary>
        private static List<SPListItem> Filter(List<SPListItem> items, SPList source, ContentMigrationTemplateMessage template)
        {
            if (template?.AdvancedFilterType == AdvancedFilterType.CAMLQuery && !string.IsNullOrWhiteSpace(template.CAMLQuery))
            {
                var found = new HashSet<int>(source.GetItems(template.CAMLQuery).Select(i => i.Id));
                items = items.Where(i => i.IsFolder || found.Contains(i.Id)).ToList();
            }
            if (template?.IsFilterByRangeEnabled == true && DateTime.TryParse(template.FilterRangeStartDate, out var start)
                && DateTime.TryParse(template.FilterRangeEndDate, out var end))
            {
                string field = template.FilterByRangeType == TimeStamps.Created ? "Created" : "Modified";
                items = items.Where(i => i.IsFolder || (Stamp(i, field) >= start.Date && Stamp(i, field) < end.Date.AddDays(1))).ToList();
            }
            return items;
        }

        /// <summary>An item's date (Created, Modified) as the server keeps it; the earliest date when it has none.</summary>
        private static DateTime Stamp(SPListItem item, string field)
        {
            return item.Values.TryGetValue(field, out var text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date)
                ? date : DateTime.MinValue;
        }

        /// <summary>The first of "name (1).ext", "name (2).ext" ... no item of the list has.</summary>
        private static string FreeName(SPList target, string path)
        {
            int slash = path.LastIndexOf('/'), dot = path.LastIndexOf('.');
            if (dot <= slash)
                dot = path.Length;
            for (int n = 1; ; n++)
            {
                string candidate = path.Substring(0, dot) + $" ({n})" + path.Substring(dot);
                if (target.GetItemByUrl(candidate) == null)
                    return candidate;
            }
        }

        /// <summary>
        /// The destination list's content type the item takes under the content type mapping: the
        /// mapping of the item's content type (ContentTypeId; the closest mapped ancestor, or the
        /// one of its name), matched in the destination list by id or name. Null without a mapping.
        /// </summary>
        private static string MappedContentTypeId(SPListItem item, SPList source, SPList target, ContentMigrationTemplateMessage template)
        {
            if (template?.ContentTypeMapping == null || template.ContentTypeMapping.Count == 0 || !item.Values.TryGetValue("ContentTypeId", out var sourceId) || string.IsNullOrEmpty(sourceId))
                return null;
            lock (source.Web.Server.SyncRoot)
            {
                string sourceName = source.ContentTypes.FirstOrDefault(c => string.Equals(c.Id, sourceId, StringComparison.OrdinalIgnoreCase))?.Name;
                var mapped = template.ContentTypeMapping
                    .Where(m => m.Key != null && ((m.Key.Id?.Value != null && sourceId.StartsWith(m.Key.Id.Value, StringComparison.OrdinalIgnoreCase))
                                                  || (sourceName != null && string.Equals(m.Key.Name, sourceName, StringComparison.OrdinalIgnoreCase))))
                    .OrderByDescending(m => string.Equals(m.Key.Name, sourceName, StringComparison.OrdinalIgnoreCase) ? int.MaxValue : m.Key.Id?.Value?.Length ?? 0)
                    .Select(m => m.Value).FirstOrDefault();
                if (mapped == null)
                    return null;
                return target.ContentTypes.FirstOrDefault(c => mapped.Id?.Value != null && c.Id.StartsWith(mapped.Id.Value, StringComparison.OrdinalIgnoreCase))?.Id
                       ?? target.ContentTypes.FirstOrDefault(c => string.Equals(c.Name, mapped.Name, StringComparison.OrdinalIgnoreCase))?.Id;
            }
        }
    }
}

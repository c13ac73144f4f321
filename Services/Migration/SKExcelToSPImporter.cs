/*
 * Imports one sheet of a spreadsheet into a destination list and resolves user or group names to
 * login names. The sheet is read and its leading rows dropped, and the list is looked up by id and
 * then by URL. Existing items can be deleted first, then the rows go to the content migrator with
 * a template built from the options, and files are attached to the items last. The destination
 * connection and web come from the base class's MigrationConfig. Every read of the list's items
 * happens under the server's SyncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Turns spreadsheet values into SharePoint values of the run's destination.</summary>
    public class SKExcelToSPImporter : SharePointServiceBase, ISKExcelToSPImporter
    {
        public SKExcelToSPImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Each name (comma or semicolon separated: a login, display name or email) that the
        /// destination knows gives its login name; unknown names are left out.
        /// </summary>
        public Task<string> GetUserOrGroupLoginNames(string names, bool isGroup = false)
        {
            // Empty or whitespace input returns an empty string without touching the destination.
            if (string.IsNullOrWhiteSpace(names))
                return Task.FromResult(string.Empty);
            // MigrationConfig is read null-conditionally, so a missing config passes nulls on to
            // Web.
            var web = Web(MigrationConfig?.DestinationConnection, MigrationConfig?.CurrentDestinationWeb?.SiteUrl);
            // Example: "a,b;;c" gives three names, because RemoveEmptyEntries drops the empty
            // entry between the semicolons. Names are not trimmed. The query is lazy, so
            // ResolvePrincipal runs only when string.Join enumerates it below.
            var logins = names.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => web.Server.ResolvePrincipal(n, isGroup)?.LoginName)
                .Where(l => l != null);
            // If only a and c resolve, the result is "loginA,loginC"; if none resolve, it is an
            // empty string. The work is synchronous and Task.FromResult only wraps it.
            return Task.FromResult(string.Join(",", logins));
        }
    
        public async Task ImportFromExcelSheetToSp(string filePath, ImportExcelOptionsMessage options, Resource targetList, string listUrl, IExcelManager excelManager)
        {
            // The rows are removed from the highest index down so that each removal does not shift
            // the rows still to be removed. LowerLimit is clamped to 0..Rows.Count: 3 on a 10-row
            // sheet removes indices 2, 1 and 0, a negative value removes nothing, and 50 removes
            // every row.
            DataTable sheet = await excelManager.GetExcelDataAsync(filePath, options.Sheet, 0);
            // The first LowerLimit rows are not imported.
            for (int i = Math.Min(Math.Max(options.LowerLimit, 0), sheet.Rows.Count) - 1; i >= 0; i--)
                sheet.Rows.RemoveAt(i);

            // The target's own SiteUrl wins; without one, the config's current destination web is
            // used.
            string siteUrl = string.IsNullOrEmpty(targetList?.SiteUrl) ? MigrationConfig?.CurrentDestinationWeb?.SiteUrl : targetList.SiteUrl;
            var web = Web(MigrationConfig?.DestinationConnection, siteUrl);
            // The lookup order is the GUID in targetList.ID, then listUrl, then targetList.Url. A
            // null or non-GUID ID skips the id lookup, and when all three fail the import stops
            // before anything is deleted or written.
            var list = (Guid.TryParse(targetList?.ID, out var id) ? web.GetListById(id) : null)
                       ?? web.GetListForUrl(listUrl ?? string.Empty) ?? web.GetListForUrl(targetList?.Url ?? string.Empty)
                       ?? throw new InvalidOperationException($"The list '{targetList?.Name}' does not exist at {siteUrl}.");
            // The model form is what the deleter and the migrator take; the host list object stays
            // in use for its items and root folder.
            var destList = SharePointRequest.ToModel(list);

            // Deletion runs before the import. DeleteAllRecords wins and passes int.MaxValue, so
            // Take keeps every item; DeleteNRecords 5 deletes the five lowest ids.
            if (options.DeleteAllRecords || options.DeleteNRecords > 0)
                await DeleteRecords(list, destList, options.DeleteAllRecords ? int.MaxValue : options.DeleteNRecords);

            // Only these four option values reach the migrator's template, and null mappings
            // become an empty list.
            var template = new ContentMigrationTemplateMessage
            {
                FileSystemColumnMappings = options.FileSystemColumnMappings ?? new List<SKFieldMappingInfo>(),
                BehaviourColumn = options.BehaviourColumn,
                SilentModeActionBehaviour = options.SilentModeActionBehaviour,
                IsTurboEnabled = options.IsTurboEnabled
            };
            using (var contentMigrator = MigrationBaseFactory.GetInstance<ISCContentMigrator>())
                await contentMigrator.MigreateListItems(sheet, destList, template, list.RootFolderUrl, filePath, options.Sheet, null, SharePointSiteObject.SharePointListItem.ToString());

            // Attachments are added after the migration because AttachFiles finds each row's item
            // by its key value. A null AttachmentColumn is looked up as an empty name instead of
            // null.
            if (options.CanImportAttachments && sheet.Columns.Contains(options.AttachmentColumn ?? string.Empty))
                AttachFiles(sheet, list, options);
        }

        /// <summary>The first count items of the list (by id) are deleted.</summary>
        private async Task DeleteRecords(SharePointHost.SPList list, SKListOrLibrary destList, int count)
        {
            List<int> ids;
            // The ids are collected under the lock and the deletes run outside it, one at a time.
            // Folders are excluded, and ids are sorted ascending before Take.
            lock (list.Web.Server.SyncRoot)
                ids = list.Items.Where(i => !i.IsFolder).Select(i => i.Id).OrderBy(i => i).Take(count).ToList();
            using (var itemMigrator = MigrationBaseFactory.GetInstance<Contracts.ListContentMigration.ISKListItemMigrator>())
                foreach (int itemId in ids)
                {
                    // Cancellation is checked before each delete; items deleted before it stay
                    // deleted.
                    MigrationConfig?.CancellationToken.ThrowIfCancellationRequested();
                    await itemMigrator.DeleteItem(MigrationConfig?.DestinationConnection, destList.SiteUrl, destList, itemId.ToString());
                }
        }

        /// <summary>
        /// The files the attachment column names (separated by ';') are attached to the row's item: the
        /// item whose field mapped from the behaviour column (else the first mapped column) has the row's value.
        /// </summary>
        private void AttachFiles(DataTable sheet, SharePointHost.SPList list, ImportExcelOptionsMessage options)
        {
            // Only mappings with a destination field and at least one source field can serve as
            // the key.
            var mappings = (options.FileSystemColumnMappings ?? new List<SKFieldMappingInfo>()).Where(m => m.DestField != null && m.MappedSourceFields?.Count > 0).ToList();
            // Example: with BehaviourColumn "Code", a mapping whose source field is displayed or
            // named "Code" is the key; without one, the first usable mapping is.
            var key = mappings.FirstOrDefault(m => m.MappedSourceFields.Any(f => f.DisplayName == options.BehaviourColumn || f.InternalName == options.BehaviourColumn)) ?? mappings.FirstOrDefault();
            if (key == null)
                return;
            // The first of the key's source internal names that the sheet has as a column supplies
            // the row values; with none, no attachments are added.
            string keyColumn = key.MappedSourceFields.Select(f => f.InternalName).FirstOrDefault(sheet.Columns.Contains);
            if (keyColumn == null)
                return;
            foreach (DataRow row in sheet.Rows)
            {
                string paths = Convert.ToString(row[options.AttachmentColumn]);
                if (string.IsNullOrWhiteSpace(paths))
                    continue;
                // Convert.ToString turns DBNull into an empty string, and that empty string is
                // matched like any other value.
                string keyValue = Convert.ToString(row[keyColumn]);
                lock (list.Web.Server.SyncRoot)
                {
                    // The match is ordinal and case-sensitive. An item lacking the field compares
                    // null, which never equals the row's string. When several items share the
                    // value, the last one in the collection gets the files.
                    var item = list.Items.LastOrDefault(i => string.Equals(i.Values.TryGetValue(key.DestField.InternalName, out var v) ? v : null, keyValue, StringComparison.Ordinal));
                    if (item == null)
                        continue;
                    // "C:\a.pdf; C:\b.docx" gives two trimmed paths, and each is stored under its
                    // file name only.
                    foreach (string path in paths.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()))
                    {
                        // A missing file is only logged; the row's other paths and later rows go
                        // on.
                        if (File.Exists(path))
                            item.Attachments[Path.GetFileName(path)] = File.ReadAllBytes(path);
                        else
                            Logger?.LogInfoMessage($"ImportFromExcelSheetToSp: The attachment '{path}' of '{keyValue}' does not exist.");
                    }
                }
            }
        }
}
}

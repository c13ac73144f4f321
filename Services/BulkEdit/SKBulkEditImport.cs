/*
 * Writes spreadsheet values back onto list items. The sheet is read through the given Excel
 * manager, and each template column is matched to a sheet header. Every row with a valid ID then
 * updates that item through the list item migrator on the run's source connection. Rows are
 * handled in sheet order with one request each, and a cancellation stops the loop before the next
 * row.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.BulkEdit
{
    /// <summary>
    /// Each row of the template's sheet names an item by its ID column; the template's columns the sheet
    /// holds (by display or internal name) take the row's values.
    /// </summary>
    public class SKBulkEditImport : SKBulkEditBase, ISKBulkEditImport
    {
        public SKBulkEditImport(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartBulkEditImport(string filePath, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template, IExcelManager excelManager)
        {
            var destList = FindList(list, siteUrl);
            DataTable sheet = await excelManager.GetExcelDataAsync(filePath, template?.SheetName, 0);
            if (!sheet.Columns.Contains("ID"))
                throw new InvalidOperationException($"The sheet '{template?.SheetName}' has no ID column.");
            // A column matches by internal name first, then by display name. Template columns the
            // sheet lacks are dropped, so a sheet holding only ID sends each item an empty value
            // list.
            var columns = Columns(template)
                .Select(c => new { Column = c, Header = sheet.Columns.Contains(c.InternalName) ? c.InternalName : sheet.Columns.Contains(c.Name ?? string.Empty) ? c.Name : null })
                .Where(c => c.Header != null).ToList();
            using (var itemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>())
                foreach (DataRow row in sheet.Rows)
                {
                    MigrationConfig?.CancellationToken.ThrowIfCancellationRequested();
                    // Blank, non-numeric, zero or negative IDs skip the row without a message; for
                    // example, "abc" and "0" are both passed over.
                    if (!int.TryParse(Convert.ToString(row["ID"]), out int itemId) || itemId <= 0)
                        continue;
                    // Convert.ToString turns an empty cell into empty text. A column with managed
                    // keywords sends its keyword labels instead of the cell.
                    var values = columns.Select(c => FieldValue(c.Column, Convert.ToString(row[c.Header]))).ToList();
                    await itemMigrator.CreateOrUpdateItem(MigrationConfig?.SourceConnection, destList.SiteUrl, destList, values, itemId);
                }
        }
    }
}

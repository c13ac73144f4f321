/*
 * Exports a list's items to a spreadsheet file. The list is found through the run's source
 * connection, and all of its items are read as XML rows. Only the rows named in itemIds are kept,
 * each becoming a table row of its ID followed by one cell per template column, keyed by internal
 * name. The generator's success flag is returned, and its message is logged on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.BulkEdit
{
    /// <summary>The chosen items (all items when none are named) as sheet rows: ID and the template's columns.</summary>
    public class SKBulkEditExport : SKBulkEditBase, ISKBulkEditExport
    {
        public SKBulkEditExport(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task<bool> StartBulkEditExport(List<string> itemIds, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template, string filePath)
        {
            var destList = FindList(list, siteUrl);
            var columns = Columns(template);
            var table = new DataTable(destList.Title ?? "Items");
            table.Columns.Add("ID");
            foreach (var column in columns)
                table.Columns.Add(column.InternalName);
            List<XmlNode> rows;
            using (var itemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>())
                rows = await itemMigrator.GetListItems(MigrationConfig?.SourceConnection, destList.SiteUrl, destList);
            foreach (var row in rows)
            {
                string id = row.Attributes?["ows_ID"]?.Value;
                // A null itemIds keeps every row, while an empty list keeps none. Ids are compared
                // as exact text against ows_ID, so "7" matches but "07" does not.
                if (itemIds != null && !itemIds.Contains(id))
                    continue;
                var values = new List<object> { id };
                // Each cell is read from the row's "ows_"-prefixed attribute, in the same order as
                // the table's headers. An item without that attribute gets a null cell.
                values.AddRange(columns.Select(c => (object)row.Attributes?["ows_" + c.InternalName]?.Value));
                table.Rows.Add(values.ToArray());
            }
            using (var generator = new ExcelGenerator())
            {
                var result = generator.CreateExcelDocument(table, filePath);
                if (!result.IsSuccess)
                    Logger?.LogInfoMessage($"StartBulkEditExport: {result.Message}");
                return result.IsSuccess;
            }
        }
    }
}

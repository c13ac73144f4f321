/*
 * Exports the chosen source lists into SQL Server over one open connection, one list after
 * another. Each list's report row is sent before the work starts and again, with its final status,
 * when the work ends. ExportList creates the table, adds missing columns, then writes each item
 * with its own statement. Names enter the SQL text only through Quote, and values only as
 * parameters. A failed list is logged and marked as an error and the next list runs, while
 * cancellation marks the row as aborted and stops the whole export.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Exports each chosen list of the source web (MigrationConfigPackage.CurrentSourceWeb) into a table
    /// named after the list: one nvarchar column a list column (ID first), one row an item. The table
    /// is created when missing; a row whose ID is already there is replaced. Every list gets a report row.
    /// </summary>
    public class SKListToSQLImport : SKMigratorBase, ISKListToSQLImport
    {
        public SKListToSQLImport(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartImportFromListsToSQL(List<Resource> lists, string connectionString)
        {
            var config = OMigrationConfigPackage;
            var siteUrl = config.CurrentSourceWeb?.SiteUrl;
            var web = SharePointRequest.Web(config.SourceConnection, siteUrl);
            using (var sql = new SqlConnection(connectionString))
            {
                // One connection serves every list of the call and is closed when the loop ends or
                // throws.
                await sql.OpenAsync();
                foreach (var resource in lists ?? new List<Resource>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    var row = MigrationHelper.CreateItemDetails(resource.Name, "List", SharePointSiteObject.Sql, config, siteUrl, sql.Database);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        // A GUID id is sought across every web of the server, not only the current
                        // one. Then the list's URL and its name are tried on the current web. A
                        // list found by none of these lookups throws and becomes an error row.
                        var list = (Guid.TryParse(resource.ID, out var id) ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == id) : null)
                                   ?? web.GetListByUrl(resource.Url) ?? web.GetListByUrl(resource.Name)
                                   ?? throw new InvalidOperationException($"The list '{resource.Name}' does not exist at {siteUrl}.");
                        List<SPListItem> items;
                        // Folders are left out, so only items become rows.
                        lock (web.Server.SyncRoot)
                            items = list.Items.Where(i => !i.IsFolder).ToList();
                        await ExportList(sql, list.Title, items);
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        // After the row is marked as aborted, the cancellation is rethrown, so
                        // later lists are not exported. The finally block still reports the row.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartImportFromListsToSQL: While exporting '{resource.Name}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
            }
        }

        private static async Task ExportList(SqlConnection sql, string listTitle, List<SPListItem> items)
        {
            var table = Quote(listTitle);
            // The columns are the union of keys over all items, compared without case. ID is left
            // out because it is the key column.
            var columns = items.SelectMany(i => i.Values.Keys).Where(k => !k.Equals("ID", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Table and column names cannot be parameters: they are quoted; every value is a parameter.
            var create = $"IF OBJECT_ID(@table, 'U') IS NULL CREATE TABLE {table} ([ID] int PRIMARY KEY"
                         + string.Concat(columns.Select(c => $", {Quote(c)} nvarchar(max) NULL")) + ")";
            // The table is created only when OBJECT_ID finds no user table by that quoted name. An
            // existing table keeps its columns and is widened by the loop below.
            using (var cmd = new SqlCommand(create, sql))
            {
                cmd.Parameters.AddWithValue("@table", table);
                await cmd.ExecuteNonQueryAsync();
            }
            foreach (var column in columns)
            {
                // COL_LENGTH is null when the column is missing, so each column is added only
                // once. Table columns not in this list are left as they are.
                using (var cmd = new SqlCommand($"IF COL_LENGTH(@table, @column) IS NULL ALTER TABLE {table} ADD {Quote(column)} nvarchar(max) NULL", sql))
                {
                    cmd.Parameters.AddWithValue("@table", table);
                    cmd.Parameters.AddWithValue("@column", column);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            foreach (var item in items)
            {
                // Parameter numbers follow column order: with the columns Title and Status, @p0 is
                // the ID, @p1 is Title and @p2 is Status.
                var names = new[] { "[ID]" }.Concat(columns.Select(Quote));
                var values = new[] { "@p0" }.Concat(columns.Select((c, n) => "@p" + (n + 1)));
                // Deleting by ID before inserting replaces a row already exported for the same
                // item.
                var text = $"DELETE FROM {table} WHERE [ID] = @p0; INSERT INTO {table} ({string.Join(", ", names)}) VALUES ({string.Join(", ", values)})";
                using (var cmd = new SqlCommand(text, sql))
                {
                    cmd.Parameters.AddWithValue("@p0", item.Id);
                    // A column the item has no value for, or whose value is null, is written as
                    // DBNull.
                    for (int n = 0; n < columns.Count; n++)
                        cmd.Parameters.AddWithValue("@p" + (n + 1), item.Values.TryGetValue(columns[n], out var v) && v != null ? (object)v : DBNull.Value);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// A closing bracket inside a name is doubled, so "Q]1" becomes "[Q]]1]" and cannot end the
        /// quoted name early.
        /// </summary>
        private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";
    }
}

/*
 * Tests the two spreadsheet imports against a SharePointServer on a fresh local port: files named
 * by path with column metadata into a library, and sheet rows into a list. One config and one
 * factory are built per instance and shared by every importer and Excel manager resolved in a
 * test, so report items from all imports in a test collect on _config. Workbook writes a one-sheet
 * .xlsx into the instance's temp folder, and Map builds a text-field mapping from a sheet column.
 * Dispose stops the server, disposes the container and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Scheduling
{
    /// <summary>
    /// The two spreadsheet imports that the import screens and the scheduled runner start:
    /// files listed by path with metadata into a library, and sheet rows into a list.
    /// </summary>
    public class SpreadsheetImportTests : IDisposable
    {
        /// <summary>
        /// The first instance listens on 15101, because the counter is incremented before use.
        /// </summary>
        private static int _port = 15100;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        /// <summary>
        /// Kept so a test can read the report items that the imports write to the shared config.
        /// </summary>
        private readonly MigrationConfigPackage _config;
        /// <summary>
        /// A unique temp folder for the source files and workbooks of one instance.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SpreadsheetImportTests()
        {
            _dest = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            Directory.CreateDirectory(_dir);
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // Only the destination is set. Both kinds of import in this class write to the
            // destination web.
            var config = _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.ImportMetadataExcel,
                Logger = new SKLogger(Guid.NewGuid()),
                DestinationConnection = new Connection { SiteUrl = _dest.BaseUrl, RootSiteUrl = _dest.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentDestinationWeb = new SKWebInfo(_dest.BaseUrl + "/", "Root", _dest.Webs[0].Id.ToString())
            };
            // The factory comes from a child scope holding this config. Everything it resolves
            // reports to _config.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _dest.Stop();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The file is named after the sheet, so two workbooks with the same sheet name in one test
        /// would overwrite each other. Each row array must list its values in column order.
        /// </summary>
        private string Workbook(string sheet, string[] columns, params string[][] rows)
        {
            var table = new DataTable(sheet);
            foreach (var column in columns)
                table.Columns.Add(column);
            foreach (var row in rows)
                table.Rows.Add(row);
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            string path = Path.Combine(_dir, sheet + ".xlsx");
            using (var excel = new ExcelGenerator())
                Assert.True(excel.CreateExcelDocument(dataSet, path).IsSuccess);
            return path;
        }

        /// <summary>
        /// The destination field is typed "Text", and the source column is given by both its
        /// internal and display name.
        /// </summary>
        private static SKFieldMappingInfo Map(string column, string field) => new SKFieldMappingInfo
        {
            DestField = new SKField { InternalName = field, DisplayName = field, FieldTypeAsString = "Text" },
            MappedSourceFields = new List<SKField> { new SKField { InternalName = column, DisplayName = column } }
        };

        // A scheduled metadata import: each row's file goes to the row's folder under the row's name, with its mapped column.
        [Fact]
        public async Task FilesListedByPathAreImportedWithTheirMetadata()
        {
            var library = _dest.Webs[0].AddList("Documents", "Shared Documents", true);
            // The mapping below targets this field.
            library.AddField("Dept", "Dept", "Text");
            string source = Path.Combine(_dir, "q1.txt");
            File.WriteAllText(source, "quarter");
            // One row: the file's full path, a folder path inside the library, the name the file
            // takes there, and the value for Dept.
            string workbook = Workbook("Files", new[] { "Path", "Folder", "Name", "Department" }, new[] { source, "Reports/2020", "first.txt", "Sales" });

            using (var importer = _factory.GetInstance<ISKImportFilesByPath>())
            using (var excel = _factory.GetInstance<IExcelManager>())
                await importer.StartImportFsToSp(workbook, "Files", library.Id.ToString(), _dest.BaseUrl, "Path", "Folder", "Name",
                    new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour(), FileSystemColumnMappings = new List<SKFieldMappingInfo> { Map("Department", "Dept") } },
                    new ImportCopyOptionsMessage(), excel);

            // The URL is the library's "Shared Documents" plus the row's folder and name. For
            // example, "Reports/2020" and "first.txt" give /Shared
            // Documents/Reports/2020/first.txt.
            var file = library.GetItemByUrl("/Shared Documents/Reports/2020/first.txt");
            // The stored bytes decode to the text written to the source file.
            Assert.Equal("quarter", System.Text.Encoding.UTF8.GetString(file.File.Content));
            Assert.Equal("Sales", file.Values["Dept"]);
        }

        // A scheduled Excel import that deletes the list's records first: only the sheet's rows remain.
        [Fact]
        public async Task SheetRowsReplaceTheListItems()
        {
            var tasks = _dest.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddField("Priority", "Priority", "Text");
            // A record that DeleteAllRecords must remove before the rows are imported.
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "old", ["Priority"] = "Low" });
            string workbook = Workbook("Rows", new[] { "Name", "Level" }, new[] { "first", "High" }, new[] { "second", "Low" });
            var options = new ImportExcelOptionsMessage
            {
                Sheet = "Rows",
                DeleteAllRecords = true,
                SilentModeActionBehaviour = new SilentModeActionBehaviour(),
                FileSystemColumnMappings = new List<SKFieldMappingInfo> { Map("Name", "Title"), Map("Level", "Priority") }
            };

            using (var importer = _factory.GetInstance<ISKExcelToSPImporter>())
            using (var excel = _factory.GetInstance<IExcelManager>())
                await importer.ImportFromExcelSheetToSp(workbook, options, new Resource(SharePointSiteObject.List) { ID = tasks.Id.ToString(), SiteUrl = _dest.BaseUrl }, _dest.BaseUrl + "/Lists/Tasks", excel);

            // Only the two sheet rows remain, in sheet order; the "old" item is gone.
            Assert.Equal(new[] { "first:High", "second:Low" }, tasks.Items.Select(i => i.Values["Title"] + ":" + i.Values["Priority"]));
        }

        // A rerun of a sheet import finds the rows imported before by the behaviour column: ReplaceItem
        // replaces them and SkipItem leaves them, so no row is imported twice.
        [Fact]
        public async Task RerunFindsImportedRowsByTheBehaviourColumn()
        {
            var tickets = _dest.Webs[0].AddList("Tickets", "Lists/Tickets", false);
            tickets.AddField("TicketNo", "TicketNo", "Text");
            // Ticket is both the behaviour column and the source of TicketNo, so a rerun can find
            // the item each row made before.
            string workbook = Workbook("Rows", new[] { "Ticket", "Name" }, new[] { "T-501", "first" }, new[] { "T-502", "second" });
            // Two ReplaceItem runs followed by one SkipItem run over the same two rows.
            foreach (var behaviour in new[] { ItemExistsCopyBehaviour.ReplaceItem, ItemExistsCopyBehaviour.ReplaceItem, ItemExistsCopyBehaviour.SkipItem })
            {
                var options = new ImportExcelOptionsMessage
                {
                    Sheet = "Rows",
                    BehaviourColumn = "Ticket",
                    SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = behaviour },
                    FileSystemColumnMappings = new List<SKFieldMappingInfo> { Map("Ticket", "TicketNo"), Map("Name", "Title") }
                };
                // Each pass resolves a fresh importer and Excel manager, as separate runs would.
                using (var importer = _factory.GetInstance<ISKExcelToSPImporter>())
                using (var excel = _factory.GetInstance<IExcelManager>())
                    await importer.ImportFromExcelSheetToSp(workbook, options, new Resource(SharePointSiteObject.List) { ID = tickets.Id.ToString(), SiteUrl = _dest.BaseUrl }, _dest.BaseUrl + "/Lists/Tickets", excel);
            }

            // Exactly two items after three runs: T-501 and T-502, each once.
            Assert.Equal(new[] { "T-501", "T-502" }, tickets.Items.Select(i => i.Values["TicketNo"]).OrderBy(t => t));
        }

        // ReplaceItem with the import dialog's mappings (a sheet column named by its InternalName alone): the first
        // T-501 row replaces the item and writes no warning; the second finds it already deleted, so only it warns.
        [Fact]
        public async Task OnlyAReplaceWhoseDeleteFailsIsReportedAsCopiedAsNew()
        {
            var tickets = _dest.Webs[0].AddList("Tickets", "Lists/Tickets", false);
            tickets.AddField("TicketNo", "TicketNo", "Text");
            // An existing item whose ticket number matches the first sheet row.
            tickets.AddItem(new Dictionary<string, string> { ["Title"] = "old", ["TicketNo"] = "T-501" });
            // T-501 appears twice. The first row replaces the existing item; the second finds that
            // item already deleted.
            string workbook = Workbook("Rows", new[] { "Ticket", "Name" }, new[] { "T-501", "first" }, new[] { "T-501", "second" });
            var options = new ImportExcelOptionsMessage
            {
                Sheet = "Rows",
                BehaviourColumn = "Ticket",
                SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = ItemExistsCopyBehaviour.ReplaceItem },
                FileSystemColumnMappings = new List<SKFieldMappingInfo> { Map("Ticket", "TicketNo"), Map("Name", "Title") }
            };
            // Clears the display name of each source column, leaving only its internal name for
            // the match.
            options.FileSystemColumnMappings.ForEach(m => m.MappedSourceFields[0].DisplayName = null);

            using (var importer = _factory.GetInstance<ISKExcelToSPImporter>())
            using (var excel = _factory.GetInstance<IExcelManager>())
                await importer.ImportFromExcelSheetToSp(workbook, options, new Resource(SharePointSiteObject.List) { ID = tickets.Id.ToString(), SiteUrl = _dest.BaseUrl }, _dest.BaseUrl + "/Lists/Tickets", excel);

            // The "old" item is gone and both rows are present, in sheet order.
            Assert.Equal(new[] { "first", "second" }, tickets.Items.Select(i => i.Values["Title"]));
            // Only the second row's report item is a warning. The first replacement writes none.
            Assert.Equal(new[] { "second" }, _config.ReportItems.Where(r => r.Status == ItemMigrationStatus.Warning).Select(r => r.Title));
        }
    }
}

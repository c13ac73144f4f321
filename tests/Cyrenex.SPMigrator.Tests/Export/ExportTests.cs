/*
 * Drives the services an export to the file system uses, against a SharePoint server started per
 * test. The constructor registers a config package with the source connection and a fresh report
 * in a child Autofac scope and resolves one IMigrationBaseFactory that every test in the class
 * uses; Model() turns a server list into the SKListOrLibrary the helpers take. Tests cover list
 * rows and attachments written to a workbook and read back, CSV quoting, older file versions and
 * missing files, and batch reads that stop after the highest item id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Export
{
    /// <summary>
    /// The services the export to the file system (ExportService) calls, on a SharePoint stand-in
    /// source: list rows, attachments and file versions downloaded, the metadata workbook written.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Each instance takes the next port through Interlocked.Increment so servers started by
        /// different tests do not collide.
        /// </summary>
        private static int _port = 5700;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        private readonly string _target = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            Directory.CreateDirectory(_target);
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            var config = new MigrationConfigPackage
            {
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                Report = new MigrationReport()
            };
            // Helpers resolved from this factory share the one config, so they read the same
            // source connection and write to the same report.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            Directory.Delete(_target, true);
        }

        private SKListOrLibrary Model(SPList list)
        {
            // The helper is disposed when the block ends; .Result waits for the read so the list
            // is loaded before that.
            using (var lists = _factory.GetInstance<ISKListHelper>())
                return lists.GetListById(list.Id, null, _sp.BaseUrl).Result;
        }

        [Fact]
        public void ListRowsAndAttachmentsExportToAWorkbookThatReadsBack()
        {
            var spList = _sp.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            spList.AddField("Status", "Status", "Choice");
            var item = spList.AddItem(new Dictionary<string, string> { ["Title"] = "Plan", ["Status"] = "Open" });
            // Only the first item gets an attachment, which the row check below expects as
            // ows_Attachments 1 for it and 0 for the second.
            item.Attachments["notes.txt"] = Encoding.UTF8.GetBytes("hello");
            spList.AddItem(new Dictionary<string, string> { ["Title"] = "Build", ["Status"] = "Done" });
            var list = Model(spList);

            var rows = _factory.GetInstance<ISKListItemHelper>().GetListItems(list, null, new SKMigrationTemplate());
            Assert.Equal(new[] { "1", "0" }, rows.Select(r => r.Attributes["ows_Attachments"].Value));
            // ExportService tells the workbook's rows apart by their FileRef (ItemAbsolutePath).
            Assert.Equal(new[] { "/Lists/Tasks/1_.000", "/Lists/Tasks/2_.000" }, rows.Select(SKHelper.GetFileRefUrl));

            // Attachments are asked for the first item's id only, so Single expects exactly
            // notes.txt.
            var attachment = _factory.GetInstance<ISKListToExcelHelper>().GetAttachmentsInfo(null, _sp.BaseUrl, list, new List<int> { item.Id }).Single();
            // ExportService asks for the attachment by its URL relative to the site.
            var local = Path.Combine(_target, "notes.txt");
            // The site URL is removed from the attachment's absolute URL and the leading slash
            // trimmed, leaving the path relative to the site; true is the last argument, as in the
            // other downloads here.
            var document = _factory.GetInstance<ISKListFileHelper>().GetFileDocumentInfo(
                new SKFileInfo { RelativeUrl = attachment.Url.Replace(list.SiteUrl, "").TrimStart('/') }, list.SiteUrl,
                new FileExportParams { FilePath = local, ParentFolderPath = _target }, true).Result;
            // The result's message is passed as the assertion text so a failed download shows its
            // reason.
            Assert.False(document.IsException, document.Message);
            Assert.Equal("hello", File.ReadAllText(local));

            List<SKField> fields;
            List<SKListViewDetail> views;
            using (var lists = _factory.GetInstance<ISKListHelper>())
            {
                fields = lists.GetListFields(list, list.SiteUrl, null, true).Result;
                views = lists.GetListViewDetail(null, list.SiteUrl, list).Result;
            }
            var table = new DataTable("Base View");
            // Hidden fields are skipped, so only visible fields become columns of the Base View
            // sheet.
            foreach (var field in fields.Where(f => !f.Hidden))
                table.Columns.Add(field.InternalName);
            var helper = _factory.GetInstance<ISKMigrationHelper>();
            foreach (var row in rows)
            {
                var dataRow = table.NewRow();
                // Each item row is copied into a DataRow of the table before being added, with
                // 1033 as the last argument.
                helper.FillDataRowForExport(fields, row, dataRow, table, 1033);
                table.Rows.Add(dataRow);
            }
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            // A second sheet named after the list's only view takes that view's fields as columns,
            // so the read-back can check the view's field order.
            var view = new DataTable(views.Single().ViewName);
            views.Single().ViewFields.ForEach(f => view.Columns.Add(f));
            dataSet.Tables.Add(view);

            var workbook = Path.Combine(_target, "Tasks.xlsx");
            using (var excel = new ExcelGenerator())
                Assert.True(excel.CreateExcelDocument(dataSet, workbook).IsSuccess);
            using (var reader = _factory.GetInstance<IExcelManager>())
            {
                Assert.Contains("Status", reader.GetExcelColumnsAsync(workbook, "Base View").Result);
                // The All Items sheet is expected to hold exactly Title then Status, in the view's
                // order.
                Assert.Equal(new[] { "Title", "Status" }, reader.GetExcelColumnsAsync(workbook, "All Items").Result);
            }
        }

        [Fact]
        public void CsvQuotesValuesHoldingCommasAndQuotes()
        {
            var table = new DataTable();
            table.Columns.Add("Title");
            // The value holds a comma and double quotes, so CSV quoting wraps it in quotes and
            // doubles each inner quote, giving "a, ""b""" as the second line.
            table.Rows.Add("a, \"b\"");
            var path = Path.Combine(_target, "out.csv");
            using (var excel = new ExcelGenerator())
                Assert.True(excel.CreateExcelDocumentInCSV(table, path).IsSuccess);
            Assert.Equal(new[] { "Title", "\"a, \"\"b\"\"\"" }, File.ReadAllLines(path));
        }

        [Fact]
        public void AnOlderVersionDownloadsItsOwnContentAndAMissingFileIsReported()
        {
            var docs = _sp.Webs[0].AddList("Docs", "Docs", true);
            docs.SaveFile("plan.txt", Encoding.UTF8.GetBytes("v1"), null);
            // Saving the same name twice gives the file two versions, which the read below expects
            // as major versions 1 and 2.
            docs.SaveFile("plan.txt", Encoding.UTF8.GetBytes("v2"), null);
            var list = Model(docs);

            List<ItemVersionInfo> versions;
            using (var versionReader = _factory.GetInstance<ISKVersionMigrator>())
            using (var items = _factory.GetInstance<ISKListItemHelper>())
                versions = items.GetAllItemVersions(versionReader.GetVersionLabels(null, list.SiteUrl, list.Id, "1").Result, true, 0, true);
            Assert.Equal(new[] { 1, 2 }, versions.Select(v => v.MajorVersionValue));

            var files = _factory.GetInstance<ISKListFileHelper>();
            var first = Path.Combine(_target, "plan(1.0).txt");
            // Passing the first version's number makes the download fetch that version, so the
            // file holds v1 although v2 is current.
            files.GetFileDocumentInfo(new SKFileInfo { RelativeUrl = "Docs/plan.txt", VersionNumber = versions[0].VersionNumber.ToString() }, list.SiteUrl,
                new FileExportParams { FilePath = first, ParentFolderPath = _target }, true).Wait();
            Assert.Equal("v1", File.ReadAllText(first));

            // A path with no file behind it is expected to come back as a result flagged
            // IsException rather than as a thrown exception.
            var missing = files.GetFileDocumentInfo(new SKFileInfo { RelativeUrl = "Docs/gone.txt" }, list.SiteUrl,
                new FileExportParams { FilePath = Path.Combine(_target, "gone.txt"), ParentFolderPath = _target }, true).Result;
            Assert.True(missing.IsException);
        }

        [Fact]
        public void BatchesOfALargeLibraryEndOncePastTheHighestId()
        {
            var docs = _sp.Webs[0].AddList("Docs", "Docs", true);
            docs.SaveFile("a.txt", new byte[1], null);
            var list = Model(docs);
            var items = _factory.GetInstance<ISKListItemHelper>();
            var ids = items.GetMinAndMaxItemId(null, list.SiteUrl, list.Id);
            // The position starts at the list's lowest id and carries its highest id; the same
            // object goes to both batch calls because the first call is expected to move it
            // forward.
            var position = new SKListItemPosition { startId = ids.Item1, MaxIDInList = ids.Item2 };

            Assert.Single(items.GetLargeListItemsByBatch(list, new ExportOptions(), position, new SKMigrationTemplate(), null).Result);
            // After the first batch returned the only file, the start lies past the highest id, so
            // the second call is expected to return nothing, which is the signal to stop.
            Assert.Empty(items.GetLargeListItemsByBatch(list, new ExportOptions(), position, new SKMigrationTemplate(), null).Result);
        }
    }
}

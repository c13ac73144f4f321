/*
 * Exercises what the mapping and import dialogs read. Each test instance starts a SharePoint
 * server on its own port and builds an Autofac container from MigrationServicesModule. Provider()
 * opens a lifetime scope that registers a config package holding the source connection, resolves
 * IMigrationBaseFactory from it and wraps that in an SPDataProvider. A temp folder holds the file
 * system column store and the test workbook. Dispose releases the container, stops the server and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using NPOI.XSSF.UserModel;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// What the mapping and import option dialogs rest on: the columns a column mapping
    /// offers and their required flags, the content type ids the content type mapping pairs by, the
    /// file system columns kept between runs, and the sheets and headers of an imported workbook.
    /// </summary>
    public class MappingDialogsTests : IDisposable
    {
        private static int _port = 6300;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mapdlg-" + Guid.NewGuid().ToString("N"));

        public MappingDialogsTests()
        {
            // Interlocked.Increment gives each test instance a distinct port even if instances are
            // built concurrently.
            int port = Interlocked.Increment(ref _port);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            Directory.Delete(_folder, true);
        }

        private SPDataProvider Provider()
        {
            var config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()), SourceConnection = _connection };
            // The config must be registered in the child scope before Resolve, so that the
            // resolved factory reads this source connection.
            var factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
            return new SPDataProvider(_connection, _sp.BaseUrl, factory);
        }

        [Fact]
        public void FileSystemMappingOffersTheListColumnsRequiredAsItsContentTypeSays()
        {
            var web = _sp.Webs[0];
            web.AddSiteField("Region", "Region", "Text");
            var invoice = web.AddContentType("Invoice", fieldNames: "Region");
            // Marks the Region link as required; the flag reaches the target fields only through
            // SetReqAttrForMappings below.
            invoice.FieldLinks.Single().Required = true;
            var list = web.AddList("Invoices", "Lists/Invoices", false);
            list.AddContentType(invoice);
            list.AddField("Tags", "Tags", "LookupMulti");
            list.AddField("Summary", "Summary", "Computed");
            var resource = new Resource { ID = list.Id.ToString(), Name = "Invoices", SiteUrl = _sp.BaseUrl };

            using (var provider = Provider())
            {
                var target = provider.GetColumnMappingFields(resource.ID);
                // Passing true asks for the source-side set, which the assertions expect to
                // include computed columns such as Summary while the target set leaves them out.
                var source = provider.GetColumnMappingFields(resource.ID, true);
                // Copies the required flags of the Invoice content type's fields onto the target
                // fields, which is how Region becomes required.
                SKHelper.SetReqAttrForMappings(target, provider.GetContentTypeFields(resource, list.ContentTypes.Single(c => c.Name == "Invoice").Id));

                // Item ids are never mapped; computed columns only on the source side.
                Assert.DoesNotContain(target, f => f.InternalName == "ID" || f.InternalName == "Summary");
                Assert.Contains(source, f => f.InternalName == "Summary");
                Assert.True(target.Single(f => f.InternalName == "Region").Required);
                // Tags was added as LookupMulti, so its mapping entry is expected to allow
                // multiple values.
                Assert.True(target.Single(f => f.InternalName == "Tags").AllowMultipleValues);
            }
        }

        [Fact]
        public void ContentTypeIdsNameTheirParentAndFolderKind()
        {
            var child = new SKContentTypeId("0x0101009189AB5D3D2647B580F011DA2F356FB2");
            // Each Parent step is expected to shorten the id: the long child id gives 0x0101, and
            // 0x0101 in turn gives 0x01.
            Assert.Equal("0x0101", child.Parent.Value);
            Assert.Equal("0x01", new SKContentTypeId("0x0101").Parent.Value);
            // An id beginning 0x0120 is expected to mark a folder content type.
            Assert.True(new SKContentTypeBase { Id = new SKContentTypeId("0x012000AB") }.IsFolder);
            // The child's parent id is expected to be a key of the built-in content type table.
            Assert.True(BuiltInContentTypes.SharePointBuiltInContentTypes.ContainsKey(child.Parent.Value));
        }

        [Fact]
        public void SavedFileSystemColumnsReplaceTheOldOnesWithoutRepeats()
        {
            var manager = new FileSystemMappingManager(_folder);
            manager.SaveColumns(new List<string> { "Owner", "Department" });
            // DeleteColumns clears the first set, so only what the second save writes should
            // remain.
            manager.DeleteColumns();
            // Holds a case-only duplicate and an empty name; the read-back expects just Project,
            // so duplicates compare without case, the first spelling is kept and empty names are
            // dropped.
            manager.SaveColumns(new List<string> { "Project", "project", "" });

            Assert.Equal(new[] { "Project" }, new FileSystemMappingManager(_folder).GetAllColumns().Select(c => c.ColumnName));
        }

        [Fact]
        public void ImportReadsTheSheetsAndHeaderOfAWorkbook()
        {
            var path = Path.Combine(_folder, "import.xlsx");
            // Builds the workbook with NPOI: Orders gets a header row and one data row, and Notes
            // is left empty, so listing sheets and reading headers can be checked separately.
            using (var workbook = new XSSFWorkbook())
            {
                var sheet = workbook.CreateSheet("Orders");
                var header = sheet.CreateRow(0);
                header.CreateCell(0).SetCellValue("Title");
                header.CreateCell(1).SetCellValue("Amount");
                sheet.CreateRow(1).CreateCell(0).SetCellValue("first");
                workbook.CreateSheet("Notes");
                using (var file = File.Create(path))
                    workbook.Write(file);
            }

            using (var excel = new NPOIExcelManager())
            {
                // .Result blocks on each async read; sheet names are expected in the order they
                // were created.
                Assert.Equal(new[] { "Orders", "Notes" }, excel.GetExcelSheetsAsync(path).Result);
                Assert.Equal(new[] { "Title", "Amount" }, excel.GetExcelColumnsAsync(path, "Orders").Result);
                // Data rows are keyed by the header texts, so the first row after the header is
                // read by its Title column.
                Assert.Equal("first", excel.GetExcelDataAsync(path, "Orders", 0).Result.Rows[0]["Title"]);
            }
        }
    }
}

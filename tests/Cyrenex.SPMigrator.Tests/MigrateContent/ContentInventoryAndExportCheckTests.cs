/*
 * Runs two source-side services against a local SharePoint server: the content inventory over
 * chosen items of a library, and the export post-check that compares a library with files on disk.
 * The constructor builds one config, initializes its report and resolves the factory in a scope
 * holding that config. Both tests then read their results from that config's SPInventoryItems or
 * ReportItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.Services.PostMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The content screen's item inventory and the export screen's post-check, against the SharePoint stand-in.</summary>
    public class ContentInventoryAndExportCheckTests : IDisposable
    {
        /// <summary>
        /// Bumped with Interlocked so each test object's server gets its own port, 16101 for the
        /// first.
        /// </summary>
        private static int _port = 16100;
        private readonly SharePointServer _src;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        private readonly SPList _library;

        public ContentInventoryAndExportCheckTests()
        {
            _src = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // Only the source side is set; CurrentSourceWeb names the server's first web, where
            // the library is added.
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Migration,
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _src.BaseUrl, RootSiteUrl = _src.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentSourceWeb = new SKWebInfo(_src.BaseUrl + "/", "Source", _src.Webs[0].Id.ToString())
            };
            _config.InitializeReport();
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
            _library = _src.Webs[0].AddList("Docs", "Docs", true);
        }

        public void Dispose()
        {
            _container.Dispose();
            _src.Stop();
        }

        // A chosen folder counts and sums the files below it; an id the list no longer holds gets a failed row.
        [Fact]
        public async Task FolderRowCountsItsFilesAndMissingIdFails()
        {
            // Q1 holds two files of 3 and 4 bytes.
            var folder = _library.AddFolder(_library.RootFolderUrl, "Q1");
            _library.SaveFile(folder.ServerRelativeUrl + "/a.txt", new byte[3], null);
            _library.SaveFile(folder.ServerRelativeUrl + "/b.txt", new byte[4], null);

            // Two ids are passed, the folder's and 999, which no item in the list has; the
            // inventory service is disposed when it finishes.
            using (var inventory = _factory.GetInstance<ISPContentInventory>())
                await inventory.StartInventoryOnContent(new List<string> { folder.Id.ToString(), "999" },
                    new Resource(SharePointSiteObject.Library) { ID = _library.Id.ToString(), Name = "Docs" }, _src.BaseUrl, SharePointSiteObject.Library, null, null);

            var rows = _config.SPInventoryItems.Select(e => e.Item).ToList();
            Assert.Equal(2, rows.Count);
            // Rows follow the order of the ids: the folder row counts its 2 files and sums their
            // sizes, 3 + 4 = 7, and the missing id's row is Failed.
            Assert.Equal((SharePointSiteObject.Folder, 2, 7.0), (rows[0].SPObject, rows[0].ItemCount, rows[0].Size));
            Assert.Equal(ItemMigrationStatus.Failed, rows[1].Status);
        }

        // Each exported file is looked for under the library's folder: a file missing there is an error row.
        [Fact]
        public async Task ExportCheckFlagsTheFileMissingOnDisk()
        {
            // Two one-byte files in the library root.
            _library.SaveFile(_library.RootFolderUrl + "/a.txt", new byte[1], null);
            _library.SaveFile(_library.RootFolderUrl + "/b.txt", new byte[1], null);
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The export target gets a Docs folder named after the library that holds only a.txt,
            // so b.txt is missing on disk.
            Directory.CreateDirectory(Path.Combine(target, "Docs"));
            File.WriteAllText(Path.Combine(target, "Docs", "a.txt"), "x");
            try
            {
                using (var check = new SKExportFromSPPostMigrator(_factory))
                    await check.StartPostExport(new List<Resource> { new Resource(SharePointSiteObject.Library) { ID = _library.Id.ToString(), Name = "Docs", SiteUrl = _src.BaseUrl } },
                        new ExportOptions { Target = target });

                // Report rows are keyed by title: the library row and a.txt succeed, while b.txt
                // is an error.
                var rows = _config.ReportItems.ToDictionary(r => r.Title, r => r.Status);
                Assert.Equal(ItemMigrationStatus.Success, rows["Docs"]);
                Assert.Equal(ItemMigrationStatus.Success, rows["a.txt"]);
                Assert.Equal(ItemMigrationStatus.Error, rows["b.txt"]);
            }
            finally
            {
                // The temporary target is removed even when an assertion fails.
                Directory.Delete(target, true);
            }
        }
    }
}

/*
 * Builds one HR web on a local SharePoint server with two files that have their own permissions,
 * runs a governance data-collection job over it, and checks the privilege and document grids built
 * from that run. It also checks the Excel export of a row type declared here. The constructor
 * seeds the server and builds an Autofac container. Each test that needs data calls CollectedRun,
 * which resolves every service through a lifetime scope holding that run's own config package.
 * Dispose releases the container, stops the server and removes the store folder.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cyrenex.SKGovernance.Services.Analytics;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.GovernanceControls
{
    /// <summary>
    /// The governance grid reports (highest privileges, externally shared documents, webs, and the
    /// grid's Excel export) over what a data-collection job read from the SharePoint stand-in.
    /// </summary>
    public class GridReportTests : IDisposable
    {
        /// <summary>
        /// Shared across instances and bumped with Interlocked, so each test object (xUnit builds
        /// one per test) starts its server on a new port: the first gets 11201, the next 11202.
        /// </summary>
        private static int _port = 11200;
        private readonly SharePointServer _sp;
        /// <summary>
        /// A new temporary folder per test object, handed to SqliteManager, so one object's runs do
        /// not reuse another's store.
        /// </summary>
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-grids-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly List<SMResource> _resources;

        public GridReportTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var hr = _sp.AddWeb("/sites/hr", "HR");
            var docs = hr.AddList("Documents", "Shared Documents", true);
            var guest = _sp.AddUser("i:0#.f|membership|guest_x.com#ext#@t.onmicrosoft.com", "Guest", "guest@x.com");
            var alice = _sp.AddUser("i:0#.f|membership|alice@t.onmicrosoft.com", "Alice", "alice@t.com");
            var shared = docs.SaveFile("Shared Documents/b.txt", Encoding.UTF8.GetBytes("123"), null);
            // b.txt stops inheriting and gets Read for both the guest and Alice, making it the one
            // file the guest holds rights on.
            shared.BreakRoleInheritance();
            shared.AddRoleAssignment(guest, "Read");
            shared.AddRoleAssignment(alice, "Read");
            // plan.txt gives Alice Full Control, which is above the Read she also holds on b.txt.
            var plan = docs.SaveFile("Shared Documents/plan.txt", Encoding.UTF8.GetBytes("1"), null);
            plan.BreakRoleInheritance();
            plan.AddRoleAssignment(alice, "Full Control");

            var builder = new ContainerBuilder();
            // The manager is built from a lambda so it gets this test object's store folder; the
            // other services are registered by type and take their dependencies from the
            // container.
            builder.Register(c => new SqliteManager(_storeFolder)).As<ISqliteManager>();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            builder.RegisterType<DataUpdater>().As<IDataUpdater>();
            builder.RegisterType<ListAnalytics>().As<IListAnalytics>();
            builder.RegisterType<UserAnalytics>().As<IUserAnalytics>();
            builder.RegisterType<DocumentsAnalytics>().As<IDocumentsAnalytics>();
            _container = builder.Build();
            // The grids are scoped to the HR site by its id.
            _resources = new List<SMResource> { new SMResource { SiteId = hr.Id } };
        }

        /// <summary>
        /// Returns a package whose scope has already run one daily collection job against the HR
        /// site, ready for the analytics services to be resolved from it.
        /// </summary>
        private async Task<GovernanceConfigPackage> CollectedRun()
        {
            var package = new GovernanceConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            package.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(package));
            var job = new ScheduleJobView { SiteColUrl = _sp.BaseUrl + "/sites/hr", Status = ScheduledJobStatus.Inprogress, ScheduleInterval = GovernanceScheduleInterval.daily_run };
            // The job is stored first and then passed to RunScheduledJobs.
            await package.GetInstance<ISqliteManager>().SaveOrUpdateDataCollectionJobAsync(job, false);
            await package.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { job });
            return package;
        }

        [Fact]
        public async Task HighestPrivilegeGridRanksEachUsersBestLevelFirst()
        {
            var run = await CollectedRun();
            var rows = await run.GetInstance<IUserAnalytics>().GetUsersWithHighestPrevileges(null, _resources, 0, null);

            // Alice holds Read on b.txt and Full Control on plan.txt, so her row shows only Full
            // Control; the expected order puts her ahead of the guest, whose only level is Read.
            Assert.Equal(new[] { "Alice:Full Control:HR", "Guest:Read:HR" }, rows.Select(r => $"{r.User.Title}:{r.HighestPrevilege}:{r.SiteName}"));
        }

        [Fact]
        public async Task ExternallySharedDocumentsAreTheItemsGivenToAGuest()
        {
            var run = await CollectedRun();
            var documents = run.GetInstance<IDocumentsAnalytics>();

            // Of the two items with their own permissions, only b.txt has the guest on it, so it
            // is the single externally shared row.
            Assert.Equal("b.txt", (await documents.GetExternallySharedDocuments(null, _resources, 0)).Single().ItemTitle);
            // Both b.txt and plan.txt broke inheritance, giving two unique-permission rows.
            Assert.Equal(2, (await documents.GetUniquePermissionDocuments(null, _resources, 0)).Count);
        }

        /// <summary>
        /// A row type for the export test: one renamed column, one hidden column, a nested SMUser
        /// and a list of strings.
        /// </summary>
        private class ExportRow
        {
            [System.ComponentModel.DisplayName("Site Name")] public string Title { get; set; }
            [System.ComponentModel.Browsable(false)] public string Hidden { get; set; }
            public SMUser Owner { get; set; }
            public List<string> Tags { get; set; }
        }

        [Fact]
        public void GridExportNamesColumnsByAttributeAndSpreadsNestedTypes()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            var rows = new List<ExportRow> { new ExportRow { Title = "HR", Hidden = "x", Owner = new SMUser { Title = "Alice" }, Tags = new List<string> { "a", "b" } } };

            // typeof(SMUser) names the nested type whose properties the generator spreads into
            // columns of their own.
            Assert.True(new ExcelGenerator().CreateExcelDocumentWithAttributes(rows, path, typeof(SMUser)).IsSuccess);

            using (var document = SpreadsheetDocument.Open(path, false))
            {
                var sheetRows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>()
                    .Select(r => r.Descendants<Cell>().Select(c => c.InnerText).ToList()).ToList();
                Assert.Equal("Site Name", sheetRows[0][0]);
                Assert.DoesNotContain("Hidden", sheetRows[0]);
                // The Owner's Title appears under a plain Title header, found by its index in the
                // header row rather than a fixed position.
                Assert.Equal("Alice", sheetRows[1][sheetRows[0].IndexOf("Title")]);
                // The list column comes last and joins its values with a semicolon and a space: a
                // and b give a; b.
                Assert.Equal("a; b", sheetRows[1].Last());
            }
            File.Delete(path);
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            // The folder may not exist, for example when a test never uses the store.
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }
    }
}

/*
 * Saves one site collection's webs, lists and users into a SqliteManager store in a unique
 * temporary folder, then draws charts from it through GraphManager: a chart created and read back,
 * the default list, site and user templates, and count charts. Each series' Activities carry a
 * point's Name and Count, which the tests join into "Name:Count" strings. The first series is the
 * Y axis, and a second one, where present, is the Y2 axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Graphs;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// The dashboard's custom charts through IGraphManager, over a small local store holding what a
    /// data-collection run stored for one site collection.
    /// </summary>
    public class DashboardGraphTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance keeps each test's store apart; Dispose deletes it.
        /// </summary>
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-graphs-" + Guid.NewGuid().ToString("N"));
        private readonly Guid _siteId = Guid.NewGuid();
        private readonly SqliteManager _store;

        public DashboardGraphTests()
        {
            _store = new SqliteManager(_storeFolder);
            var data = new SiteCollectionData { JobId = Guid.NewGuid(), Site = new SPO365TenantSite { SiteId = _siteId, Title = "HR", Url = "http://127.0.0.1/sites/hr" } };
            data.Lists.Add(new SPO365List { Id = Guid.NewGuid(), Title = "Documents", IsLibrary = true, ItemCount = 4, Size = 900 });
            data.Lists.Add(new SPO365List { Id = Guid.NewGuid(), Title = "Policies", IsLibrary = true, ItemCount = 2, Size = 100 });
            data.Lists.Add(new SPO365List { Id = Guid.NewGuid(), Title = "Tasks", IsLibrary = false, ItemCount = 7 });
            data.Webs.Add(new SPO365Web { Id = Guid.NewGuid(), Title = "HR", Url = "http://127.0.0.1/sites/hr", ListsCount = 1, LibraryCount = 2 });
            data.Webs.Add(new SPO365Web { Id = Guid.NewGuid(), Title = "Team", Url = "http://127.0.0.1/sites/hr/team", ListsCount = 1 });
            data.Users.Add(new SMUser { LoginName = "a", Title = "Ann", IsExternal = false });
            data.Users.Add(new SMUser { LoginName = "b", Title = "Bob", IsExternal = true });
            data.Users.Add(new SMUser { LoginName = "c", Title = "Cy", IsExternal = true });
            // Constructors can't await, so the save is waited on synchronously before any test
            // reads the store.
            _store.SaveSiteCollectionDataAsync(data).Wait();
        }

        [Fact]
        public async Task SavedChartDrawsTheLibrariesItemsAndSizeFromTheStore()
        {
            var resources = new List<SMResource> { new SMResource { SiteId = _siteId } };
            using (var manager = new GraphManager(_store, new SPDataProvider(null)))
            {
                await manager.CreateGraphAsync(new GraphInformation
                {
                    Name = "Library sizes", ReportModule = ReportModule.PrgmReports, ReportOn = SPItemType.Library, WidgeType = ChartControlType.Bar,
                    XName = "Title", YName = "Item Count", YAggregate = "Sum", Y2Name = "Size", Y2Aggregate = "Sum"
                });
                // Single holds because the fresh store starts with no saved charts, so the chart
                // just created is the only one read back.
                var saved = (await manager.GetGraphsAsync()).Single();
                var series = await manager.GetGraphDataAsync(saved, resources);

                // ReportOn Library drops Tasks (IsLibrary false); the Sum of Item Count per Title
                // gives Documents 4 and Policies 2.
                Assert.Equal(new[] { "Documents:4", "Policies:2" }, series[0].Activities.Select(a => a.Name + ":" + a.Count));
                // The second series is the Y2 axis: the Sum of Size gives 900 and 100, in the same
                // order as the Y series.
                Assert.Equal(new[] { 900, 100 }, series[1].Activities.Select(a => a.Count));
            }
        }

        [Fact]
        public async Task ListAndWebTemplatesReadTheCollectedValuesTheirAxesName()
        {
            var resources = new List<SMResource> { new SMResource { SiteId = _siteId } };
            // The list templates and the site templates are joined into one list that Points
            // searches by Name.
            var templates = ModelHelper.GetDefaultListTemplates().Concat(ModelHelper.GetDefaultSiteTemplates()).ToList();
            using (var manager = new GraphManager(_store, new SPDataProvider(null)))
            {
                // Draws a named default template over the stored collection and renders only its
                // first series as "Name:Count" points.
                async Task<IEnumerable<string>> Points(string template) =>
                    (await manager.GetGraphDataAsync(templates.First(t => t.Name == template), resources))[0].Activities.Select(a => a.Name + ":" + a.Count);

                // A list's size is not collected (only a library's files): the libraries only.
                Assert.Equal(new[] { "Documents:900", "Policies:100" }, await Points("Top Libraries by size"));
                Assert.Equal(new[] { "Documents:4", "Policies:2", "Tasks:7" }, await Points("Top List/Libraries with highest items"));
                // The two libraries count under DocumentLibrary, and Tasks, the one list, counts
                // under GenericList.
                Assert.Equal(new[] { "DocumentLibrary:2", "GenericList:1" }, await Points("Lists/Libraries by templates"));
                // The web chart counts the sub webs, as its grid (the web grid) lists them.
                Assert.Equal(new[] { "Team:1" }, await Points("Top Webs with highest Lists/Libraries"));
                // Page views and visits are not collected: both series (Y and Y2), with no points.
                var visits = await manager.GetGraphDataAsync(templates.First(t => t.Name == "Top Sites with highest visits and unique viewers"), resources);
                // The visits template defines a Y and a Y2 series, so both names come back
                // although neither series has points.
                Assert.Equal(new[] { "Page Views", "Page Visits" }, visits.Select(s => s.Name));
                Assert.All(visits, s => Assert.Empty(s.Activities));
            }
        }

        [Fact]
        public async Task CountGroupsUsersAndActivityKindsGiveNoPoints()
        {
            var resources = new List<SMResource> { new SMResource { SiteId = _siteId } };
            using (var manager = new GraphManager(_store, new SPDataProvider(null)))
            {
                var users = await manager.GetGraphDataAsync(new GraphInformation { ReportOn = SPItemType.User, XName = "Is External", YName = "Users", YAggregate = "Count" }, resources);
                var activities = await manager.GetGraphDataAsync(new GraphInformation { ReportOn = SPItemType.ActivityLogs, XName = "Activity Date", YName = "Activities", YAggregate = "Count" }, resources);

                // Counts users by IsExternal: Ann is internal (False:1), and Bob and Cy are
                // external (True:2).
                Assert.Equal(new[] { "False:1", "True:2" }, users[0].Activities.Select(a => a.Name + ":" + a.Count));
                // The stored users are users (the principal-type template's X), not None.
                var kinds = await manager.GetGraphDataAsync(ModelHelper.GetDefaultUserGroupTemplates().First(t => t.Name == "Principal type and count"), resources);
                Assert.Equal(new[] { PrincipalType.User + ":3" }, kinds[0].Activities.Select(a => a.Name + ":" + a.Count));
                // No activity logs were stored, so the Count by Activity Date gives an empty first
                // series.
                Assert.Empty(activities[0].Activities);
            }
        }

        public void Dispose()
        {
            // An IOException on delete is swallowed, so a folder that can't be removed does not
            // fail the test run.
            try { Directory.Delete(_storeFolder, true); } catch (IOException) { }
        }
    }
}

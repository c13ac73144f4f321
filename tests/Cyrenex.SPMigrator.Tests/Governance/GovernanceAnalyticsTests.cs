/*
 * Collects two site collections of a SharePointServer on a loopback port, HR with content and
 * permissions and an empty Finance, into a SqliteManager store. It then checks the site, user,
 * security, content-type, list and document analytics resolved from the run's package.
 * CollectedRun saves a job row per site collection and runs both in one RunScheduledJobs call.
 * Each test calls it after any extra setup on the server, so that setup is collected too.
 * _resources names both collections by Id, so every report covers HR and Finance together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SKGovernance.Services.Analytics;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// The governance reports (sites, users and groups, permissions, content types, documents) as
    /// a report screen asks them of its run, after a data-collection job read two site collections
    /// of the SharePoint stand-in into a local store.
    /// </summary>
    public class GovernanceAnalyticsTests : IDisposable
    {
        /// <summary>
        /// Raised with Interlocked.Increment, so each test instance's server takes the next port,
        /// 7401 first.
        /// </summary>
        private static int _port = 7400;
        private readonly SharePointServer _sp;
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-reports-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly List<SMResource> _resources;

        public GovernanceAnalyticsTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var hr = _sp.AddWeb("/sites/hr", "HR");
            var docs = hr.AddList("Documents", "Shared Documents", true);
            docs.SaveFile("Shared Documents/a.txt", Encoding.UTF8.GetBytes("12345"), null).SetValues(new Dictionary<string, string> { ["Author"] = "i:0#.f|membership|guest_x.com#ext#@t.onmicrosoft.com" });
            var guest = _sp.AddUser("i:0#.f|membership|guest_x.com#ext#@t.onmicrosoft.com", "Guest", "guest@x.com");
            var shared = docs.SaveFile("Shared Documents/b.txt", Encoding.UTF8.GetBytes("123"), null);
            // b.txt gets unique permissions: a Read for the guest and a Contribute for HR Members,
            // the two assignments that the user and security reports count.
            shared.BreakRoleInheritance();
            shared.AddRoleAssignment(guest, "Read");
            shared.AddRoleAssignment(_sp.AddGroup("HR Members"), "Contribute");
            // This hidden list is the one the hidden-lists report returns, and it is also HR's one
            // list in the site totals.
            hr.AddList("Workflow Tasks", "Lists/WorkflowTasks", false).Hidden = true;
            hr.AddContentType("Contract", "HR", "0x0101");
            // Finance holds nothing, so its totals below are all zero.
            var fin = _sp.AddWeb("/sites/fin", "Finance");

            var builder = new ContainerBuilder();
            // Each resolve builds a new SqliteManager over the same folder, so the analytics read
            // what the job wrote.
            builder.Register(c => new SqliteManager(_storeFolder)).As<ISqliteManager>();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            builder.RegisterType<DataUpdater>().As<IDataUpdater>();
            builder.RegisterType<ListAnalytics>().As<IListAnalytics>();
            builder.RegisterType<SiteAnalytics>().As<ISiteAnalytics>();
            builder.RegisterType<UserAnalytics>().As<IUserAnalytics>();
            builder.RegisterType<SecurityAnalytics>().As<ISecurityAnalytics>();
            builder.RegisterType<ContentTypeAnalytics>().As<IContentTypeAnalytics>();
            builder.RegisterType<DocumentsAnalytics>().As<IDocumentsAnalytics>();
            _container = builder.Build();
            _resources = new List<SMResource> { new SMResource { SiteId = hr.Id }, new SMResource { SiteId = fin.Id } };
        }

        /// <summary>A run's package (the scheduler's batch scope), after its job collected both site collections.</summary>
        private async Task<GovernanceConfigPackage> CollectedRun()
        {
            // The scope registers the package itself, so services resolved through it can depend
            // on the package.
            var package = new GovernanceConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            package.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(package));
            var jobs = new List<ScheduleJobView>();
            foreach (var url in new[] { "/sites/hr", "/sites/fin" })
            {
                var job = new ScheduleJobView { SiteColUrl = _sp.BaseUrl + url, Status = ScheduledJobStatus.Inprogress, ScheduleInterval = GovernanceScheduleInterval.daily_run };
                await package.GetInstance<ISqliteManager>().SaveOrUpdateDataCollectionJobAsync(job, false);
                jobs.Add(job);
            }
            // Both job rows are saved before this single call runs them together.
            await package.GetInstance<IDataUpdater>().RunScheduledJobs(jobs);
            return package;
        }

        [Fact]
        public async Task SiteReportsTotalEachSiteCollectionAndSplitThemByActivity()
        {
            var run = await CollectedRun();
            using (var sites = run.GetInstance<ISiteAnalytics>())
            {
                var statistics = await sites.GetSiteStatistics(_resources, new AuditFilter());
                // HR: 8 bytes (5 + 3), one library, one list (the hidden one) and two items;
                // Finance: all zeros.
                Assert.Equal(new[] { "HR:8:1:1:2", "Finance:0:0:0:0" }, statistics.Select(s => $"{s.Title}:{s.StorageUsage}:{s.LibraryCount}:{s.ListsCount}:{s.ItemsCount}"));

                // A window from one day back to one minute ahead holds the files saved in setup,
                // so HR is active and Finance, with no items, is not.
                var lastDay = new AuditFilter { DateFilter = DateFilter.CustomDateRange, FromDateTime = DateTime.UtcNow.AddDays(-1), ToDateTime = DateTime.UtcNow.AddMinutes(1) };
                var activity = await sites.GetActiveAndInActiveSites(_resources, lastDay);
                Assert.Equal(new[] { "HR:True", "Finance:False" }, activity.Select(s => $"{s.Title}:{s.IsActive}"));
            }
        }

        [Fact]
        public async Task UserReportsCountTheUniquePermissionsOfEachPrincipal()
        {
            var run = await CollectedRun();
            using (var users = run.GetInstance<IUserAnalytics>())
            {
                var guests = await users.GetExternalUsers(null, _resources, new AuditFilter());
                // The HR guest has one unique permission, the Read on b.txt.
                Assert.Equal(1, guests.Single(g => g.User.SiteCollectionUrl.EndsWith("/sites/hr")).UniquePermissionsCount);
                // Limit 1 asks for a single group; HR Members, with its one Contribute on b.txt,
                // is that group.
                var groups = await users.GetGroupStatistics(null, _resources, new AuditFilter { Limit = 1 });
                Assert.Equal("HR Members:1", groups.Select(g => $"{g.Group.Title}:{g.UniquePermissionsCount}").Single());
                var assignments = await users.GetRoleAssignments(_resources, new AuditFilter());
                // Both sides are sorted, so the order in which the assignments come back does not
                // matter.
                Assert.Equal(new[] { "HR:Read", "HR:Contribute" }.OrderBy(x => x), assignments.Select(a => $"{a.WebTitle}:{a.RoleDefs}").OrderBy(x => x));
            }
        }

        [Fact]
        public async Task GroupsOfAnotherSiteCollectionAreNotItsGroups()
        {
            var run = await CollectedRun();
            using (var users = run.GetInstance<IUserAnalytics>())
                Assert.Equal(new[] { "HR Members " + _sp.BaseUrl + "/sites/hr" }, (await users.GetGroupStatistics(null, _resources, new AuditFilter())).Select(g => $"{g.Group.Title} {g.Group.SiteCollectionUrl}"));
        }

        [Fact]
        public async Task SiteAndWebAssignmentsAreCollectedBesideTheItems()
        {
            var owner = _sp.AddUser("i:0#.f|membership|owner@t.onmicrosoft.com", "Owner", "owner@t.com");
            var hr = _sp.FindWeb("/sites/hr");
            // HR's root web and the Team sub web break inheritance and give Owner their own
            // assignments before the run collects them.
            hr.BreakRoleInheritance(false);
            hr.AddRoleAssignment(owner, "Full Control");
            var team = _sp.AddWeb("/sites/hr/team", "Team");
            team.BreakRoleInheritance(false);
            team.AddRoleAssignment(owner, "Edit");
            var run = await CollectedRun();
            using (var users = run.GetInstance<IUserAnalytics>())
                Assert.Equal(new[] { $"{SharePointSiteObject.Site} HR:Full Control", $"{SharePointSiteObject.Web} Team:Edit" }, (await users.GetRoleAssignments(_resources, new AuditFilter()))
                    .Where(a => a.SPSiteObject != SharePointSiteObject.ListItem).Select(a => $"{a.SPSiteObject} {a.WebTitle}:{a.RoleDefs}"));
            using (var sites = run.GetInstance<ISiteAnalytics>())
                Assert.True((await sites.GetSubWebStatistics(_resources, new AuditFilter(), true)).Single().HasUniqueRoleAssignments);
        }

        [Fact]
        public async Task SecurityReportsCountLevelsAndWhereUniquePermissionsAre()
        {
            var run = await CollectedRun();
            using (var security = run.GetInstance<ISecurityAnalytics>())
            {
                // Each level is used once, both on b.txt: Contribute for HR Members and Read for
                // the guest.
                var levels = (await security.GetPermissionLevelUsage(null, _resources, false, false)).Single().Activities;
                Assert.Equal(new[] { "Contribute:1", "Read:1" }, levels.Select(l => $"{l.Name}:{l.Count}"));
                var lists = await security.GetListPermissionUsages(null, _resources);
                // Documents is the one list holding an item with unique permissions, b.txt.
                Assert.Equal("HR/Documents:1", lists.Select(l => $"{l.WebTitle}/{l.ListTitle}:{l.UniquePermissionsCount}").Single());
            }
        }

        [Fact]
        public async Task CollectedContentTypesHiddenListsAndLibrariesReachTheirReports()
        {
            var run = await CollectedRun();
            using (var contentTypes = run.GetInstance<IContentTypeAnalytics>())
            {
                var contract = (await contentTypes.GetContentTypes(_resources, new AuditFilter())).Single(c => c.Name == "Contract");
                // Contract keeps its parent id and the web it was added to; it sits on no list, so
                // its ListTitle is null.
                Assert.Equal(new[] { "0x0101", "HR", null }, new[] { contract.ParentContentTypeId, contract.WebTitle, contract.ListTitle });
            }
            using (var lists = run.GetInstance<IListAnalytics>())
                Assert.Equal("Workflow Tasks", (await lists.GetHiddenListProperties(_resources, new AuditFilter())).Single().ListTitle);
            using (var documents = run.GetInstance<IDocumentsAnalytics>())
            {
                // Documents holds both files; Finance has no library.
                Assert.Equal("Documents:2", (await documents.GetTopLibrariesWithHighestDocuments(_resources, new AuditFilter())).Select(l => $"{l.ListTitle}:{l.TotalFileCount}").Single());
                // The documents grid (a saved chart's View all) lists the collected files with their authors.
                Assert.Equal(new[] { "HR/Documents/a.txt guest@x.com", "HR/Documents/b.txt " }, (await documents.GetDocumentProperties(null, _resources, 0)).Select(d => $"{d.WebTitle}/{d.ListTitle}/{d.ItemTitle} {d.File?.Author?.Email}"));
                // Both were saved now, so both are unchanged within a period that ended yesterday.
                var lastWeek = new AuditFilter { DateFilter = DateFilter.CustomDateRange, FromDateTime = DateTime.UtcNow.AddDays(-7), ToDateTime = DateTime.UtcNow.AddDays(-1) };
                Assert.Equal(2, (await documents.GetInActiveDocuments(null, _resources, lastWeek)).Count);
            }
        }

        public void Dispose()
        {
            // The container is disposed first, then the server stops, and the folder is deleted
            // only if a run created it.
            _container.Dispose();
            _sp.Stop();
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }
    }
}

/*
 * Runs governance data-collection jobs end to end. A SharePointServer on a loopback port holds an
 * HR site collection with a sub web, a library, a group, a guest and a content type, and
 * DataUpdater.RunScheduledJobs reads it into a SqliteManager store in a temporary folder. Each
 * test saves a job row in the store, opens a batch package whose Autofac scope resolves the
 * services, and runs the job. It then checks the job's status, the Statistics totals, the list
 * analytics, the GraphManager charts or the audit reports. Activity charts and audit rows reflect
 * item values changed on the server after the run. One test drives the add-connection form
 * instead.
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
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Graphs;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Caliburn.Micro;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// A governance data-collection job as the scheduler starts it (a batch scope holding its
    /// GovernanceConfigPackage), reading the SharePoint stand-in into a local store in a temporary
    /// folder, and the dashboard totals computed from what it stored.
    /// </summary>
    public class DataCollectionJobTests : IDisposable
    {
        /// <summary>
        /// Static and raised with Interlocked.Increment, so each test instance's server starts on
        /// the next port (6901 first).
        /// </summary>
        private static int _port = 6900;
        private readonly SharePointServer _sp;
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-store-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;

        public DataCollectionJobTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var hr = _sp.AddWeb("/sites/hr", "HR");
            // The sub web's Tasks list holds one item last modified two days back, which keeps it
            // out of the one-day window the list analytics test uses.
            _sp.AddWeb("/sites/hr/team", "HR Team").AddList("Tasks", "Lists/Tasks", false).AddItem(new Dictionary<string, string> { ["Title"] = "Plan", ["Modified"] = DateTime.UtcNow.AddDays(-2).ToString("o") });
            var docs = hr.AddList("Documents", "Shared Documents", true);
            // The 5 bytes of a.txt and the 3 bytes of b.txt give the 8 bytes of storage that the
            // dashboard test expects.
            docs.SaveFile("Shared Documents/a.txt", Encoding.UTF8.GetBytes("12345"), null);
            // b.txt gets a Read assignment for a guest login; that guest is the one external
            // principal counted for this site collection.
            docs.SaveFile("Shared Documents/b.txt", Encoding.UTF8.GetBytes("123"), null)
                .AddRoleAssignment(_sp.AddUser("i:0#.f|membership|guest_x.com#ext#@t.onmicrosoft.com", "Guest", "guest@x.com"), "Read");
            var members = _sp.AddGroup("HR Members");
            members.Members.Add(_sp.AddUser("i:0#.f|membership|ann@t.onmicrosoft.com", "Ann", "ann@t.com"));
            // The HR web then gets its own assignment, giving HR Members Contribute; Ann, the
            // group's one member, is what the group charts count.
            hr.BreakRoleInheritance(false);
            hr.AddRoleAssignment(members, "Contribute");
            // The Clause site field is attached to the Contract content type, giving the one site
            // column that its chart counts.
            hr.AddSiteField("Clause", "Clause", "Text");
            hr.AddContentType("Contract", "HR", "0x0101", "Clause");

            var builder = new ContainerBuilder();
            // The lambda builds a new SqliteManager on each resolve, all over the same folder, so
            // every resolved store reads what the job wrote.
            builder.Register(c => new SqliteManager(_storeFolder)).As<ISqliteManager>();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            builder.RegisterType<DataUpdater>().As<IDataUpdater>();
            builder.RegisterType<Statistics>().As<IStatistics>();
            builder.RegisterType<ListAnalytics>().As<IListAnalytics>();
            _container = builder.Build();
        }

        private GovernanceConfigPackage NewBatch()
        {
            var package = new GovernanceConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            package.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(package));
            return package;
        }

        private async Task<ScheduleJobView> ScheduleJob(string siteUrl)
        {
            var job = new ScheduleJobView { SiteColUrl = siteUrl, Status = ScheduledJobStatus.Inprogress, ScheduleInterval = GovernanceScheduleInterval.daily_run };
            await new SqliteManager(_storeFolder).SaveOrUpdateDataCollectionJobAsync(job, false);
            return job;
        }

        [Fact]
        public async Task JobCollectsTheSiteCollectionIntoTheStoreAndTheDashboardCountsIt()
        {
            var job = await ScheduleJob(_sp.BaseUrl + "/sites/hr");
            var batch = NewBatch();
            // A guest of another site collection only is none of this one's users.
            _sp.AddWeb("/sites/sales", "Sales").AddList("Leads", "Lists/Leads", false).AddItem(new Dictionary<string, string> { ["Title"] = "Lead" })
                .AddRoleAssignment(_sp.AddUser("i:0#.f|membership|sam_y.com#ext#@t.onmicrosoft.com", "Sam", "sam@y.com"), "Read");

            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { job });

            var store = batch.GetInstance<ISqliteManager>();
            // A successful run leaves the daily job's stored status Scheduled, unlike the
            // InternalExecutionError of an unreachable server.
            Assert.Equal(ScheduledJobStatus.Scheduled, (await store.GetDataCollectionJobsAsync()).Single().Status);
            var siteId = _sp.FindWeb("/sites/hr").Id;
            // The collected site collection is found by the HR web's Id, the same id that the
            // resources below use.
            Assert.NotNull(await store.GetActiveSCBySiteColIdAsync(siteId.ToString()));

            var stats = batch.GetInstance<IStatistics>();
            var resources = new List<SMResource> { new SMResource { SiteId = siteId } };
            // Two webs: HR and its Team sub web; the Sales site is another site collection and
            // does not count.
            Assert.Equal(2, await stats.GetWebsCount(resources));
            // 5 + 3 bytes of the two files.
            Assert.Equal(8, await stats.GetSitesTotalStorage(resources));
            // Only the guest on b.txt counts; Sam, assigned on the Sales list, belongs to another
            // site collection.
            Assert.Equal(1, await stats.GetExternalPrincipalsCount(resources, true));
            var counts = await stats.GetListAndLibrariesCount(resources);
            // Lists 1 (Tasks), libraries 1 (Documents), items 3 (a.txt, b.txt and the Plan item).
            Assert.Equal(new[] { 1, 1, 3 }, new[] { counts.ListsCount, counts.LibraryCount, counts.ItemsCount });
        }

        [Fact]
        public async Task ListAnalyticsSplitTheCollectedListsByActivityInThePeriod()
        {
            var batch = NewBatch();
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { await ScheduleJob(_sp.BaseUrl + "/sites/hr") });
            var resources = new List<SMResource> { new SMResource { SiteId = _sp.FindWeb("/sites/hr").Id } };
            // The library's files were saved now, the Tasks item two days ago.
            var lastDay = new AuditFilter { DateFilter = DateFilter.CustomDateRange, FromDateTime = DateTime.UtcNow.AddDays(-1), ToDateTime = DateTime.UtcNow.AddMinutes(1) };

            using (var analytics = batch.GetInstance<IListAnalytics>())
            {
                // The window runs one minute ahead, so files saved moments ago fall inside it;
                // Documents, in web HR, is the one list with changes in it.
                var modified = await analytics.GetModifiedLists(resources, lastDay);
                Assert.Equal(new[] { "Documents/HR" }, modified.Select(l => $"{l.ListTitle}/{l.WebTitle}"));
                // The only item in Tasks was modified two days back, outside the window, so Tasks
                // is the list with no activity.
                Assert.Equal(new[] { "Tasks" }, (await analytics.GetListsWithNoActivities(resources, lastDay)).Select(l => l.ListTitle));
            }
        }

        [Fact]
        public async Task ActivityTemplatesSplitByTheirLegendAndFilterExternalUsers()
        {
            var batch = NewBatch();
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { await ScheduleJob(_sp.BaseUrl + "/sites/hr") });
            var hr = _sp.FindWeb("/sites/hr");
            var docs = hr.GetListByUrl("Shared Documents").Items;
            // The Authors are set on the server after the job ran, yet the charts below split by
            // them, so these activity counts follow the items' current values on the server.
            docs.Single(i => i.Name == "a.txt").Values["Author"] = "ann";
            docs.Single(i => i.Name == "b.txt").Values["Author"] = "guest_x.com#ext#";
            // The resources carry the site URL as well as the id.
            var resources = new List<SMResource> { new SMResource { SiteId = hr.Id, Url = hr.Url, SiteUrl = hr.Url } };
            var graphs = new GraphManager(batch.GetInstance<ISqliteManager>(), batch.GetInstance<ISPDataProvider>());
            // Renders every series as "Name:point=count,...", so a legend's split and a pie's
            // slices can both be compared as strings.
            async Task<IEnumerable<string>> Series(GraphInformation template) =>
                (await graphs.GetGraphDataAsync(template, resources)).Select(s => s.Name + ":" + string.Join(",", s.Activities.Select(a => a.Name + "=" + a.Count)));

            // Today's creations (the two files, the guest's one, and the sub web's task) split by the users' kind.
            var today = DateTime.UtcNow.Date.ToShortDateString();
            // The line template gives one series per legend value, each with a single point for
            // today's date.
            Assert.Equal(new[] { $"External:{today}=1", $"Internal:{today}=2" }, await Series(ModelHelper.GetDefaultSiteTemplates().First(t => t.Name == "Internal vs External Activities")));
            // A pie draws one series: the legend's values are its slices.
            Assert.Equal(new[] { "Activities:External=1,Internal=2" }, await Series(ModelHelper.GetDefaultUserGroupTemplates().First(t => t.Name == "Internal and External user activities")));
            // The template's Yes_No filter "Is External User" keeps the guest's activity only.
            Assert.Equal(new[] { "Activities:guest_x.com#ext#=1" }, await Series(ModelHelper.GetDefaultListItemTemplates().First(t => t.Name == "Top External users with highest content activities")));
        }

        [Fact]
        public async Task ReportsListOnlyTheRowsTheirGridsViewFiltersName()
        {
            var hr = _sp.FindWeb("/sites/hr");
            // Cache is added as hidden before the run, so the collected lists include it and the
            // Hidden filter below has a list to drop.
            hr.AddList("Cache", "Lists/Cache", false).Hidden = true;
            var batch = NewBatch();
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { await ScheduleJob(_sp.BaseUrl + "/sites/hr") });
            // As in the activity test, the Authors change after the run, and the audit rows name
            // ann and the guest.
            var docs = hr.GetListByUrl("Shared Documents").Items;
            docs.Single(i => i.Name == "a.txt").Values["Author"] = "ann";
            docs.Single(i => i.Name == "b.txt").Values["Author"] = "guest_x.com#ext#";
            var resources = new List<SMResource> { new SMResource { SiteId = hr.Id, Url = hr.Url, SiteUrl = hr.Url } };
            var audit = batch.GetInstance<ISPDataProvider>();

            // A chart's View all: its saved filters (Is External User checked), as the grid takes them from the chart's context.
            var template = ModelHelper.GetDefaultListItemTemplates().First(t => t.Name == "Top External users with highest content activities");
            // ToGraphContext with no extra headers or operators yields the template's saved
            // ViewFilters, and PrepareViewFilter maps each one to the ViewFilter that
            // GetAuditReports takes.
            var saved = template.ToGraphContext(Enumerable.Empty<DataGridHeader>(), Enumerable.Empty<FilterOperator>()).ViewFilters.Select(ModelHelper.PrepareViewFilter).ToList();
            // With the template's own date filter and those filters, only the row for the guest's
            // file remains.
            Assert.Equal(new[] { "guest_x.com#ext#" }, (await audit.GetAuditReports(resources, new AuditFilter { DateFilter = template.DateFilter, ViewFilters = saved })).Select(r => r.UserName));
            // The Lists grid's presets (Base Type LIST, Hidden No) leave out the library and the hidden list.
            var lists = new List<ViewFilter> { new ViewFilter { EnumType = "BaseType", BaseType = BaseType.LIST, SelectedColumn = new DataGridHeader("Base Type", true) },
                                               new ViewFilter { SelectedColumn = new DataGridHeader("Hidden", true), FilterOperator = FilterOperator.Equals, CustomValue = "No", IsChecked = true } };
            // GetListProperties gets only the view filters: Documents fails Base Type LIST and
            // Cache fails Hidden No, which leaves Tasks.
            Assert.Equal(new[] { "Tasks" }, (await batch.GetInstance<IListAnalytics>().GetListProperties(resources, new AuditFilter { ViewFilters = lists })).Select(l => l.ListTitle));
            // Activity search's Advanced filter: "User Name contains ann" Or "Site Url contains /team".
            var columns = ModelHelper.GetFilterColumns(SPItemType.SPValid, ReportType.Complete).ToList();
            var advanced = new[] { new GovernanceViewFilter(columns) { SelectedColumn = columns.First(c => c.Name == "User Name"), FilterOperator = FilterOperator.Contains, CustomValue = "ann" },
                                   new GovernanceViewFilter(columns) { SelectedColumn = columns.First(c => c.Name == "Site Url"), FilterOperator = FilterOperator.Contains, CustomValue = "/team", LogicalOperator = LogicalOperator.Or } };
            // The Or on the second filter joins the two conditions; the call asks for page 1 at a
            // thousand items per page.
            var found = await audit.GetAuditReports(resources, new AuditFilter { DateFilter = DateFilter.LastWeek, ViewFilters = advanced.Select(ModelHelper.PrepareViewFilter).ToList() }, "", GovernanceItemsPerPage.Thousand, 1, "");
            // a.txt matches by its author ann and Plan by its /team URL; an ordinal sort puts
            // "Plan" first because upper-case letters sort before lower-case ones.
            Assert.Equal(new[] { "Plan", "a.txt" }, found.Select(r => r.ListItemTitle).OrderBy(t => t, StringComparer.Ordinal));
        }

        [Fact]
        public async Task GroupAndContentTypeTemplatesCountTheCollectedMembersAndFields()
        {
            var batch = NewBatch();
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { await ScheduleJob(_sp.BaseUrl + "/sites/hr") });
            var resources = new List<SMResource> { new SMResource { SiteId = _sp.FindWeb("/sites/hr").Id } };
            // GetAllTemplates spans every module, so the group and content type templates can be
            // found by name in one list.
            var templates = ModelHelper.GetAllTemplates();
            var manager = new GraphManager(batch.GetInstance<ISqliteManager>(), batch.GetInstance<ISPDataProvider>());
            async Task<string> Points(string template) =>
                string.Join(",", (await manager.GetGraphDataAsync(templates.First(t => t.Name == template), resources))[0].Activities.Select(a => a.Name + ":" + a.Count));

            Assert.Equal("HR Members:1", await Points("Top Groups with highest users"));
            // Ann is in one group; the guest, assigned directly on b.txt, is in none.
            Assert.Equal("Ann:1,Guest:0", await Points("Top Users and groups count"));
            // Contract holds the one Clause site column.
            Assert.Equal("Contract:1", await Points("Top Content types with highest site columns"));
        }

        [Fact]
        public async Task SiteChartsAndGridShowTheSitesTemplatesLanguagesAndSharing()
        {
            var hr = _sp.FindWeb("/sites/hr");
            // HR's sharing capability is set before the run, so both collected sites carry a
            // setting.
            hr.Sharing.SharingCapability = "ExternalUserAndGuestSharing";
            var news = _sp.AddWeb("/sites/news", "News");
            // News differs from HR in template, language and sharing, and its Pages library holds
            // one page, so each chart below splits into two points.
            news.WebTemplate = "SITEPAGEPUBLISHING#0";
            news.Language = 1031;
            news.Sharing.SharingCapability = "Disabled";
            news.AddList("Pages", "SitePages", true).SaveFile("SitePages/home.aspx", Encoding.UTF8.GetBytes("<p/>"), null);
            // The Blog sub web adds a BLOG#0 web under News.
            _sp.AddWeb("/sites/news/blog", "Blog").WebTemplate = "BLOG#0";
            var batch = NewBatch();
            // Both jobs run in one call, filling the store with both site collections.
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { await ScheduleJob(hr.Url), await ScheduleJob(news.Url) });
            var resources = new[] { hr, news }.Select(w => new SMResource { SiteId = w.Id, Url = w.Url, SiteUrl = w.Url }).ToList();
            var store = batch.GetInstance<ISqliteManager>();
            var graphs = new GraphManager(store, batch.GetInstance<ISPDataProvider>());
            async Task<string> Points(string template) =>
                string.Join(",", (await graphs.GetGraphDataAsync(ModelHelper.GetDefaultSiteTemplates().First(t => t.Name == template), resources))[0].Activities.Select(a => a.Name + "=" + a.Count));

            // HR keeps STS#3, the template it has when none is set, and News has
            // SITEPAGEPUBLISHING#0.
            Assert.Equal("SITEPAGEPUBLISHING#0=1,STS#3=1", await Points("Site template and sites count"));
            // Only sub webs count here, Team (STS#3) and Blog (BLOG#0): were HR's root web
            // counted, STS#3 would be 2.
            Assert.Equal("BLOG#0=1,STS#3=1", await Points("Web template and webs count"));
            // News is 1031 as set; HR's 1033 is the language it has when none is set.
            Assert.Equal("1031=1,1033=1", await Points("Language and sites count"));
            Assert.Equal("Disabled=1,ExternalUserAndGuestSharing=1", await Points("External sharing settings and sites count"));
            // Activities per site template: News' home.aspx gives 1, and HR's a.txt, b.txt and
            // Plan give 3.
            Assert.Equal("SITEPAGEPUBLISHING#0=1,STS#3=3", await Points("Template & activities count"));
            // The sites grid's "Content Shared with" column and the sharing doughnut.
            Assert.Equal(new[] { "HR: Anyone", "News: Only people in your organization" },
                (await new SiteAnalytics(store).GetSiteStatistics(resources, new AuditFilter())).Select(s => s.Title + ": " + s.SharingCapability.GetEnumDescription()).OrderBy(t => t));
            // The same two settings drawn as the sharing doughnut, with one site each.
            Assert.Equal("Only people in your organization=1,Anyone=1",
                string.Join(",", (await new SharingAnalytics(store).GetSharingSettingsAndSitesCount(resources))[0].Activities.Select(a => a.Name + "=" + a.Count)));
        }

        [Fact]
        public void AddConnectionFormDoesNotSaveASiteThatDoesNotExist()
        {
            var package = NewBatch();
            var connections = new ConnectionManager(_storeFolder);
            var events = new EventAggregator();
            // The form gets the batch's scope and package through a GovernanceBaseFactory, and it
            // shares the EventAggregator the test publishes on.
            var form = new AddGovernanceConnectionViewModel(events, null, connections, new GovernanceBaseFactory(package.Scope, package), Guid.NewGuid());
            form.Initialize(_sp.BaseUrl + "/sites/nothere");
            form.AuthenticationType = AuthenticationType.BrowserBased;

            // The browser sign-in's cookies for the form: it saves the connection once the site is found.
            events.PublishOnUIThread(new CookieSenderMessage(form.ViewModelId, new System.Net.CookieCollection { new System.Net.Cookie("FedAuth", "t", "/", "127.0.0.1") }, null) { SiteUrl = form.SiteUrl });
            // The cookie message is handled asynchronously, so the test polls for up to 10 seconds
            // for the form's error before asserting.
            SpinWait.SpinUntil(() => form.ErrorMessage != null, 10000);

            // The missing site's 404 leaves the connection store empty.
            Assert.Empty(connections.GetAllConnection());
            Assert.Contains("404", form.ErrorMessage);
        }

        [Fact]
        public async Task JobWhoseServerDoesNotAnswerEndsInError()
        {
            // The URL points at port 1 of the loopback address, where the test expects nothing to
            // answer.
            var job = await ScheduleJob("http://127.0.0.1:1/sites/none");
            var batch = NewBatch();

            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { job });

            // A failed run stores InternalExecutionError as the job's status.
            Assert.Equal(ScheduledJobStatus.InternalExecutionError, (await batch.GetInstance<ISqliteManager>().GetDataCollectionJobsAsync()).Single().Status);
        }

        [Fact]
        public async Task SiteOfASoftDeletedJobIsNotActive()
        {
            var job = await ScheduleJob(_sp.BaseUrl + "/sites/hr");
            var batch = NewBatch();
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { job });

            var store = batch.GetInstance<ISqliteManager>();
            var siteId = _sp.FindWeb("/sites/hr").Id.ToString();
            Assert.Equal("HR", (await store.GetActiveSCBySiteColIdAsync(siteId)).Site.Title);
            // Soft-deleting the job and saving the change makes its site collection inactive, so
            // the lookup that found HR now returns null.
            job.IsSoftDelete = true;
            await store.SaveOrUpdateDataCollectionJobAsync(job, true);

            Assert.Null(await store.GetActiveSCBySiteColIdAsync(siteId));
        }

        public void Dispose()
        {
            // The container is disposed first, then the server stops, and the folder is deleted
            // only if a test created it.
            _container.Dispose();
            _sp.Stop();
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }
    }
}

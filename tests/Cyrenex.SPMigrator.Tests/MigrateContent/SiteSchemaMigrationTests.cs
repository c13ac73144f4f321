/*
 * Exercises migration, pre-checks and post-checks of SharePoint site columns, content types,
 * workflows, webs and lists between two local SharePoint servers. xUnit builds a new instance for
 * each test, so the constructor gives each test fresh servers, a container and one shared
 * MigrationConfigPackage. Every migrator or checker comes from the same factory, so all of them
 * write report rows into that one config. The tests then read ReportItems in call order. Dispose
 * tears everything down after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>
    /// SharePoint migration of site columns, content types and workflows as the migration
    /// screen's tabs run them, between two SharePoint stand-ins.
    /// </summary>
    public class SiteSchemaMigrationTests : IDisposable
    {
        /// <summary>
        /// Shared across instances, so each constructor call advances it by 2: the first test gets
        /// 9702 and 9703, the next 9704 and 9705.
        /// </summary>
        private static int _port = 9700;
        private readonly SharePointServer _src;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;
        /// <summary>
        /// This is the single report sink for every component the factory resolves in a test.
        /// Assertions on ReportItems depend on it.
        /// </summary>
        private readonly MigrationConfigPackage _config;
        /// <summary>
        /// The factory is resolved from a scope that registers _config, which is what ties the
        /// components to that config.
        /// </summary>
        private readonly IMigrationBaseFactory _factory;

        public SiteSchemaMigrationTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _src = SharePointServer.Start($"http://127.0.0.1:{port}");
            _dest = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Migration,
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _src.BaseUrl, RootSiteUrl = _src.BaseUrl, SPVersion = SharePointVersion.O365 },
                DestinationConnection = new Connection { SiteUrl = _dest.BaseUrl, RootSiteUrl = _dest.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentSourceWeb = new SKWebInfo(_src.BaseUrl + "/", "Source", _src.Webs[0].Id.ToString()),
                CurrentDestinationWeb = new SKWebInfo(_dest.BaseUrl + "/", "Target", _dest.Webs[0].Id.ToString()),
                Template = new SKMigrationTemplate { SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            // The report has to exist before any migrator runs, since each of them appends its
            // rows to it.
            _config.InitializeReport();
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            // The container is disposed before the servers stop, and the servers stop last.
            _container.Dispose();
            _src.Stop();
            _dest.Stop();
        }

        // Copy content types: the type is created under its parent with the site columns it links.
        [Fact]
        public async Task ContentTypeIsCopiedWithItsColumns()
        {
            // Required is set on the source, so the copy can be checked for keeping it.
            _src.Webs[0].AddSiteField("Budget", "Budget", "Currency", "Finance", required: true);
            // The parent content type ID is 0x0101, and the type links the Budget column.
            var invoice = _src.Webs[0].AddContentType("Invoice", "Finance", "0x0101", "Budget");

            using (var migrator = _factory.GetInstance<ISKContentTypeMigrator>())
                await migrator.StartMigrateContentTypes(new List<SKContentTypeBase> { new SKContentTypeBase { Name = "Invoice", Id = new SKContentTypeId { Value = invoice.Id } } });

            var copy = _dest.Webs[0].ContentTypes.Single(c => c.Name == "Invoice");
            // SharePoint child content type IDs extend the parent's ID with "00" followed by a
            // GUID. A prefix of 0x010100 therefore shows the copy was created under the 0x0101
            // parent.
            Assert.StartsWith("0x010100", copy.Id);
            var budget = _dest.Webs[0].SiteFields.Single(f => f.InternalName == "Budget");
            // The link must point to the Budget column's ID on the target, which shows the column
            // was created there and linked rather than carried over by its source ID.
            Assert.Equal(new[] { budget.Id }, copy.FieldLinks.Select(l => l.FieldId));
            Assert.True(budget.Required);
            // One content type was migrated, so exactly one report row is expected.
            Assert.Equal(ItemMigrationStatus.Success, _config.ReportItems.Single().Status);
        }

        // Copy site columns: a column the target holds is skipped under the Skip rule; a missing source column fails its row.
        [Fact]
        public async Task ExistingColumnIsSkippedAndMissingOneFails()
        {
            _src.Webs[0].AddSiteField("Region", "Region", "Text");
            // The same internal name with a different title makes the skip visible: a copy would
            // overwrite the title.
            _dest.Webs[0].AddSiteField("Region", "Old region", "Text");
            _config.Template.SilentModeActionBehaviour.SiteObjectExistsBehaviour = SiteObjectExistsBehaviour.Skip;

            using (var migrator = _factory.GetInstance<ISKSiteColumnMigrator>())
                await migrator.StartMigrateSiteColumns(new List<SKField> { new SKField { InternalName = "Region" }, new SKField { InternalName = "Gone" } });

            // Single also proves that no "Gone" column was created on the target.
            Assert.Equal("Old region", _dest.Webs[0].SiteFields.Single().Title);
            // Report rows follow the input order: Region is Skipped and Gone is Failed.
            Assert.Equal(new[] { ItemMigrationStatus.Skipped, ItemMigrationStatus.Failed }, _config.ReportItems.Select(r => r.Status).ToArray());
        }

        // Pre-check of content types: columns the target lacks are named in a warning; nothing is written.
        [Fact]
        public async Task ContentTypePreCheckWarnsOfMissingColumns()
        {
            _src.Webs[0].AddSiteField("Budget", "Budget", "Currency");
            // The parent here is 0x01. The check only looks at which linked columns the target
            // lacks.
            _src.Webs[0].AddContentType("Invoice", "Finance", "0x01", "Budget");

            using (var checker = _factory.GetInstance<ISKSiteColumnsContentTypePreMigrator>())
                await checker.StartPreMigrationForContentTypes(new List<SKContentTypeBase> { new SKContentTypeBase { Name = "Invoice" } });

            // Exactly one row is written for the one content type checked.
            var row = _config.ReportItems.Single();
            Assert.Equal(ItemMigrationStatus.Warning, row.Status);
            Assert.Contains("Budget", row.Details);
            // A pre-check must leave the target unchanged, so no Invoice type may appear.
            Assert.Empty(_dest.Webs[0].ContentTypes.Where(c => c.Name == "Invoice"));
        }
        // Copy workflows: a list workflow goes onto the target list of the same title, with its task list made there; the post-check passes.
        [Fact]
        public async Task ListWorkflowIsAssociatedWithTheTargetsListOfTheSameTitle()
        {
            var srcList = _src.Webs[0].AddList("Orders", "Lists/Orders", false);
            var tasks = _src.Webs[0].AddList("Order Tasks", "Lists/OrderTasks", false);
            // The target list has the same title but a different URL, Lists/Orders2, so the
            // association can only be found by title.
            var destList = _dest.Webs[0].AddList("Orders", "Lists/Orders2", false);
            // The task list exists only on the source, which makes the migration create "Order
            // Tasks" on the target.
            var flow = new SPWorkflow { Name = "Approve", AssociatedListId = srcList.Id, TaskListId = tasks.Id, PlatformType = "SharePoint 2010" };
            _src.Webs[0].Workflows.Add(flow);
            // Rows carry the source workflow's ID, which the migrator uses to find it on the
            // source web.
            var rows = new List<SKWorkFlow> { new SKWorkFlow { ID = flow.Id, Name = "Approve" } };

            using (var migrator = _factory.GetInstance<ISKWorkFlowMigrator>())
                await migrator.StartWorkflowMigration(rows, _src.BaseUrl, _dest.BaseUrl);
            // The post-check runs after the migration and adds its rows to the same report.
            using (var checker = _factory.GetInstance<ISKWorkflowPostMigrator>())
                await checker.StartWorkflowsPostCheck(rows, _src.BaseUrl, _dest.BaseUrl);

            var copy = _dest.Webs[0].Workflows.Single();
            Assert.Equal(destList.Id, copy.AssociatedListId);
            Assert.Equal("SharePoint 2010", copy.PlatformType);
            Assert.Equal("Order Tasks", _dest.Webs[0].GetListById(copy.TaskListId).Title);
            // The rows of both the migration and the post-check must all be Success.
            Assert.All(_config.ReportItems, r => Assert.Equal(ItemMigrationStatus.Success, r.Status));
        }

        // Workflow pre-check: a workflow whose list the target lacks fails its row.
        [Fact]
        public async Task WorkflowPreCheckFailsWhenTheTargetLacksItsList()
        {
            var srcList = _src.Webs[0].AddList("Orders", "Lists/Orders", false);
            // No list with this title exists on the target, so the pre-check cannot find where the
            // workflow would go.
            var flow = new SPWorkflow { Name = "Approve", AssociatedListId = srcList.Id };
            _src.Webs[0].Workflows.Add(flow);

            using (var checker = _factory.GetInstance<ISKWorkflowPreMigrator>())
                await checker.StartWorkflowsPreCheck(new List<SKWorkFlow> { new SKWorkFlow { ID = flow.Id, Name = "Approve" } }, _src.BaseUrl, _dest.BaseUrl);

            var row = _config.ReportItems.Single();
            Assert.Equal(ItemMigrationStatus.Failed, row.Status);
            // The row's details must name the missing list, "Orders", so the user can see which
            // list to create.
            Assert.Contains("Orders", row.Details);
        }
        // Web checks: before the copy a web already at the target's place is a warning; after it, a list the copy lacks is named.
        [Fact]
        public async Task WebChecksReportAnExistingWebAndAMissingList()
        {
            var hr = _src.AddWeb("/hr", "HR");
            hr.AddList("Policies", "Lists/Policies", false);
            // The target already has a web at /hr but without the Policies list, so both checks
            // have something to report.
            var copy = _dest.AddWeb("/hr", "HR");
            var rows = new List<Resource> { new Resource { Name = "HR", SiteUrl = hr.Url, Url = hr.Url } };

            using (var checker = _factory.GetInstance<ISKWebPreMigrator>())
                await checker.StartWebsPreMigration(rows);
            using (var checker = _factory.GetInstance<IWebPostMigration>())
                await checker.StartWebsPostMigration(rows);

            Assert.Equal(new[] { ItemMigrationStatus.Warning, ItemMigrationStatus.Warning }, _config.ReportItems.Select(r => r.Status).ToArray());
            // The pre-check warning names the URL of the web already in the target's place.
            Assert.Contains(copy.Url, _config.ReportItems[0].Details);
            // The post-check warning names the list the copy lacks.
            Assert.Contains("Policies", _config.ReportItems[1].Details);
        }

        // Web and list checks of one web or list look where the check dialog's URL name or list URL puts its copy: the copy there passes the post-check, and the pre-check warns one is there.
        [Fact]
        public async Task ChecksLookWhereTheCheckDialogPutsTheCopy()
        {
            var warehouse = _src.AddWeb("/warehouse", "Warehouse");
            warehouse.AddList("Stock", "Lists/Stock", false);
            // The copy sits at a URL name that differs from the source's /warehouse, so only the
            // check configuration can lead the checks to it.
            _dest.AddWeb("/wh2026", "Warehouse").AddList("Stock", "Lists/Stock", false);
            // With ExiistingWeb, the checks look under the existing target web at the URL name
            // given in SourceWebUrlName instead of the source web's own path.
            _config.PreCheckConfiguration = new PreCheckConfiguration { WebDependencyLocation = DependencyWebCopyLocation.ExiistingWeb, ListTitle = "Warehouse", SourceWebUrlName = "wh2026" };
            var rows = new List<Resource> { new Resource { Name = "Warehouse", SiteUrl = warehouse.Url, Url = warehouse.Url } };

            using (var checker = _factory.GetInstance<IWebPostMigration>())
                await checker.StartWebsPostMigration(rows);
            using (var checker = _factory.GetInstance<ISKWebPreMigrator>())
                await checker.StartWebsPreMigration(rows);

            Assert.Equal(new[] { ItemMigrationStatus.Success, ItemMigrationStatus.Warning }, _config.ReportItems.Select(r => r.Status).ToArray());
            // Both rows must report the target base URL joined with the configured URL name as
            // their destination, which shows the checks looked there.
            Assert.All(_config.ReportItems, r => Assert.Equal(_dest.BaseUrl + "/wh2026", r.DestinationPath));

            var claims = _src.Webs[0].AddList("Claims Register", "Lists/ClaimsRegister", false);
            _dest.Webs[0].AddList("Claims Copy", "Lists/ClaimsCopy", false);
            // ListUrl points to a list whose title differs from the source list, so the checks
            // must go by the configured URL rather than by title.
            _config.PreCheckConfiguration = new PreCheckConfiguration { WebDependencyLocation = DependencyWebCopyLocation.ExiistingWeb, ListTitle = "Claims Copy", ListUrl = "Lists/ClaimsCopy" };
            var lists = new List<Resource> { new Resource(SharePointSiteObject.List) { ID = claims.Id.ToString(), Name = claims.Title, Url = "Lists/ClaimsRegister" } };
            using (var checker = _factory.GetInstance<ISKListPostMigrator>())
                await checker.StartPostMigrationCheckForLists(lists);
            using (var checker = _factory.GetInstance<ISKListPreMigrator>())
                await checker.ListsPreMigrationCheck(lists);
            // Skip(2) passes over the two web rows. Then the list post-check passes and the list
            // pre-check warns that a list already exists at that URL.
            Assert.Equal(new[] { ItemMigrationStatus.Success, ItemMigrationStatus.Warning }, _config.ReportItems.Skip(2).Select(r => r.Status).ToArray());
        }
    }
}

/*
 * Runs permission-level, user and group migrations, a user pre-check and a web inventory against
 * two local SharePointServer instances. Each test gets a fresh config whose report is initialized
 * before the Autofac scope is built, so rows carry that report's id. Tests seed the servers, run
 * one migrator from the factory, and assert on the destination, on _config.ReportItems in input
 * order, or on the inventory queue. A notifier double records the failure a migrator reports when
 * the destination cannot be reached.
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
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Migration
{
    /// <summary>
    /// SharePoint migration of site objects as the migration screen runs them: permission
    /// levels, users and groups copied between two SharePoint stand-ins, their pre-checks, and a
    /// SharePoint inventory.
    /// </summary>
    public class SiteObjectMigrationTests : IDisposable
    {
        /// <summary>
        /// Each instance takes two ports from this counter, starting at 9502 and 9503, in a range
        /// apart from the other test class's.
        /// </summary>
        private static int _port = 9500;
        private readonly SharePointServer _src;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;

        public SiteObjectMigrationTests()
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
                Template = new SKMigrationTemplate { ListCopyOption = new ListCopyOption(), SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            // The report is initialized before the factory is resolved, so _config.Report.Id
            // exists for the rows tagged during runs and for the inventory assertion.
            _config.InitializeReport();
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _src.Stop();
            _dest.Stop();
        }

        /// <summary>
        /// This notifier ignores progress messages and keeps the last failure passed to it, so a
        /// test can read what the migrator told the screen.
        /// </summary>
        private class FailureRecorder : Helper.Notification.INotifier
        {
            public GenericExceptionEventArgs Failure;
            public void NotifyProgress(string message) { }
            public void MigrationExceptionCaught(GenericExceptionEventArgs e) => Failure = e;
        }

        // The failure dialog: a copy whose destination cannot be reached tells the screen following the run.
        [Fact]
        public async Task CopyThatCannotReachItsDestinationTellsTheScreen()
        {
            var screen = new FailureRecorder();
            _config.Notifier = screen;
            // Stopping the destination before the run makes every call to it fail.
            _dest.Stop();

            using (var migrator = _factory.GetInstance<ISKUserMigrator>())
                await Assert.ThrowsAnyAsync<Exception>(() => migrator.StartMigrateUsers(new List<SKPeopleOrGroupInfo>()));

            // The ?. operator makes a missing failure fail the assertion instead of throwing a
            // NullReferenceException.
            Assert.Equal("Copying users failed", screen.Failure?.Title);
        }

        // Copy permissions: a custom level is added under its mapped name; one the target has is skipped.
        [Fact]
        public async Task PermissionLevelsAreCopiedUnderTheirMappedNames()
        {
            _src.Webs[0].RoleDefinitions.Add("Approvers");

            using (var migrator = _factory.GetInstance<ISKPermissionMigrator>())
                await migrator.StartMigratePermissions(new List<SKPermission>
                {
                    new SKPermission { Name = "Approvers", MappedPermissionLevel = "Reviewers" },
                    new SKPermission { Name = "Read" }
                });

            Assert.Contains("Reviewers", _dest.Webs[0].RoleDefinitions);
            Assert.DoesNotContain("Approvers", _dest.Webs[0].RoleDefinitions);
            // Report rows follow input order: "Approvers" is Success, and "Read", unmapped and
            // already on the target, is Skipped.
            Assert.Equal(new[] { ItemMigrationStatus.Success, ItemMigrationStatus.Skipped }, _config.ReportItems.Select(r => r.Status).ToArray());
        }

        // Copy users and groups: a user comes over under its mapped account; a group with its owner, settings and members.
        [Fact]
        public async Task UsersAndGroupsAreCopiedWithMappingsAndMembers()
        {
            var ann = _src.AddUser("i:0#.f|membership|ann@src.com", "Ann", "ann@src.com");
            var bob = _src.AddUser("i:0#.f|membership|bob@src.com", "Bob", "bob@src.com");
            var group = _src.AddGroup("Editors");
            group.Members.Add(bob);
            group.Owner = ann;
            group.Description = "Edit team";
            // Only Ann is mapped, so her account and her role as group owner move to the
            // destination login, while Bob keeps his own login.
            _config.PeopleOrGroupMappings = new List<SKPeopleOrGroupInfo>
            {
                new SKPeopleOrGroupInfo { MappedSourceUserOrGroup = ann.LoginName, MappedDestUserOrGroup = "i:0#.f|membership|ann@dest.com" }
            };

            using (var migrator = _factory.GetInstance<ISKUserMigrator>())
                await migrator.StartMigrateUsers(new List<SKPeopleOrGroupInfo> { new SKPeopleOrGroupInfo { LoginName = ann.LoginName, Name = "Ann" } });
            using (var migrator = _factory.GetInstance<ISKSharePointGroupMigrator>())
                await migrator.StartMigrateGroups(new List<SKPeopleOrGroupInfo> { new SKPeopleOrGroupInfo { ID = group.Id, Name = "Editors", LoginName = "Editors" } });

            // The second ResolvePrincipal argument is false when looking up users and true for
            // groups, as in this test.
            Assert.Equal("Ann", _dest.ResolvePrincipal("i:0#.f|membership|ann@dest.com", false).Title);
            var copy = _dest.ResolvePrincipal("Editors", true);
            Assert.Equal("Edit team", copy.Description);
            Assert.Equal("i:0#.f|membership|ann@dest.com", copy.Owner.LoginName);
            Assert.Equal(new[] { bob.LoginName }, copy.Members.Select(m => m.LoginName));
            Assert.All(_config.ReportItems, r => Assert.Equal(ItemMigrationStatus.Success, r.Status));
        }

        // Pre-check of users: a user gone from the source fails, one the target holds warns, others are ready; nothing is written.
        [Fact]
        public async Task UserPreCheckReportsWithoutWriting()
        {
            // "carl" exists only on the source and "dora" on both, while "gone" exists on neither.
            _src.AddUser("carl", "Carl", null);
            _src.AddUser("dora", "Dora", null);
            _dest.AddUser("dora", "Dora", null);

            using (var checker = _factory.GetInstance<ISKUserOrGroupPreMigrator>())
                await checker.StartPreMigrationForUsers(new List<SKPeopleOrGroupInfo>
                {
                    new SKPeopleOrGroupInfo { LoginName = "carl" }, new SKPeopleOrGroupInfo { LoginName = "dora" }, new SKPeopleOrGroupInfo { LoginName = "gone" }
                });

            // The statuses follow the input order: carl is ready, dora warns, and gone fails.
            Assert.Equal(new[] { ItemMigrationStatus.Success, ItemMigrationStatus.Warning, ItemMigrationStatus.Failed }, _config.ReportItems.Select(r => r.Status).ToArray());
            Assert.Null(_dest.ResolvePrincipal("carl", false));
        }

        // Inventory of a web: one row a list with its item count, the web's row with its lists, sub-sites walked.
        [Fact]
        public async Task WebInventoryCountsListsItemsAndSubsites()
        {
            var web = _src.AddWeb("/hr", "HR");
            _src.AddWeb("/hr/jobs", "Jobs");
            var tasks = web.AddList("Tasks", "Lists/Tasks", false);
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "a" });
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "b" });
            var totals = new InventoryCommonModel();

            using (var inventory = _factory.GetInstance<ISKSharePointInventory>())
                await inventory.StartInventoryForWebs(new List<Resource> { new Resource(SharePointSiteObject.Web) { SiteUrl = web.Url } }, new ImportCopyOptionsMessage(), totals, new List<string>(), true);
            // CompleteAdding lets GetConsumingEnumerable end once the queue is drained instead of
            // blocking for more rows.
            _config.SPInventoryItems.CompleteAdding();

            var rows = _config.SPInventoryItems.GetConsumingEnumerable().Select(e => e.Item).ToList();
            // The list row comes first with 2 items, then the HR web row whose count is its one
            // list, then the sub-site Jobs with none.
            Assert.Equal(new[] { "Tasks:2", "HR:1", "Jobs:0" }, rows.Select(r => r.Title + ":" + r.ItemCount));
            Assert.All(rows, r => Assert.Equal(_config.Report.Id, r.SessionId));
            // WebCount is 2, the HR web plus its sub-site Jobs.
            Assert.Equal(2, totals.WebCount);
        }
    }
}

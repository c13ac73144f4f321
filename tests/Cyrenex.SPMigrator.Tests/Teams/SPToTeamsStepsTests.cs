using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using GraphHost;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The SharePoint to Teams wizard's steps: the lists step (libraries with their sizes), the
    /// settings step's ranged item export, and the users step (chosen site users join the team),
    /// against the SharePoint and Graph stand-ins on this machine.
    /// </summary>
    public class SPToTeamsStepsTests : IDisposable
    {
        /// <summary>
        /// Shared by all instances, and each constructor claims the next two port numbers from it.
        /// </summary>
        private static int _port = 8870;
        private readonly SharePointServer _sp;
        private readonly GraphServer _graph;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        private readonly Connection _connection;
        private readonly MicrosoftConnection _ms = new MicrosoftConnection { DisplayableId = "admin@contoso.test", TenantName = "contoso", PrivateAccessToken = "graph-token" };

        public SPToTeamsStepsTests()
        {
            // Interlocked.Add returns the new value, so parallel instances still get distinct
            // ports: the first gets 8872 for SharePoint and 8873 for Graph, the next 8874 and
            // 8875.
            int port = Interlocked.Add(ref _port, 2);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            _graph = GraphServer.Start($"http://127.0.0.1:{port + 1}/v1.0");
            GraphSettings.BaseUrl = _graph.BaseUrl;
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            var config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()), SourceConnection = _connection };
            // The config package is registered only in this child scope, so the services the
            // factory creates receive this instance's logger and source connection.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            _graph.Stop();
        }

        [Fact]
        public async Task LibrariesComeWithTheSizeOfTheirFiles()
        {
            var docs = _sp.Webs[0].AddList("Reports", "Reports", true);
            // Two files of 300 and 200 bytes, so the library's size is expected as 300 + 200 =
            // 500.
            docs.SaveFile("Reports/a.txt", new byte[300], null);
            docs.SaveFile("Reports/b.txt", new byte[200], null);

            using (var helper = _factory.GetInstance<ISKListHelper>())
            {
                var lists = await helper.GetListsWithSize(_connection, _sp.BaseUrl);
                Assert.Equal(500, lists.Single(l => l.Title == "Reports").Size);
            }
        }

        [Fact]
        public void RangedExportKeepsOnlyItemsCreatedInTheRange()
        {
            var tasks = _sp.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "old", ["Created"] = "2020-01-05T10:00:00Z" });
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "new", ["Created"] = "2024-03-10T10:00:00Z" });
            // The range runs from 2024-03-01 to 2024-03-10 on the Created stamp. The 2020-01-05
            // item falls outside it. The item created at 10:00 on the end date is expected back,
            // so the end date counts the whole of that day.
            var filter = new IncreamentalCheck { IsFilterByRangeEnabled = true, FilterByRangeType = TimeStamps.Created, FilterRangeStartDate = "2024-03-01", FilterRangeEndDate = "2024-03-10" };

            // The list is requested by its id, and the result holds one entry per requested list
            // whose Value is a table of item rows.
            var tables = new SPDataProvider(_connection, _sp.BaseUrl, _factory).GetListItemsBetweenRange(filter, new List<Resource> { new Resource(SharePointSiteObject.List) { ID = tasks.Id.ToString() } });

            Assert.Equal(new[] { "new" }, tables.Single().Value.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Title"]));
        }

        [Fact]
        public async Task ChosenUsersJoinTheTeamAndUnknownOnesAreReturned()
        {
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            string team = (string)_graph.AddTeam("Sales")["id"];
            // Bob is known to Graph only through the address inside his claims login name. Eve has
            // an address Graph does not know. Ann is not selected, so she is expected not to be
            // reported as unknown.
            var users = new List<TeamUserItem>
            {
                new TeamUserItem { Name = "Bob", LoginName = "i:0#.f|membership|bob@contoso.test", IsSelected = true, IsOwner = true },
                new TeamUserItem { Name = "Eve", Email = "eve@elsewhere.test", IsSelected = true },
                new TeamUserItem { Name = "Ann", Email = "ann@contoso.test", IsSelected = false }
            };

            using (var migrator = _factory.GetInstance<ISKTenantGroupMigrator>())
            {
                var unknown = await migrator.MigrateUsers(_ms, team, users);

                Assert.Equal(new[] { "Eve" }, unknown.Select(u => u.Name));
                // Assert.Single with a filter fails if Bob was added twice, and his IsOwner flag
                // must arrive as the owner role.
                var member = Assert.Single(_graph.Items($"teams/{team}/members"), m => (string)m["userId"] == (string)bob["id"]);
                Assert.Contains("owner", member["roles"].Select(r => (string)r));
            }
        }

        [Fact]
        public async Task MigrateAsTeamsStepMakesTheNewTeamOnceAndReusesATeamOfThatName()
        {
            _graph.AddUser("Admin", "admin@contoso.test");
            using (var provider = _factory.GetInstance<ITeamsDataProvider>())
            {
                var made = await provider.CreateTeam(_ms, "Project Site", null, KindOfTeam.Public);
                // The second name differs only in case, yet the same team is expected back with
                // IsNew false, so the name match ignores case.
                var again = await provider.CreateTeam(_ms, "project site", null, KindOfTeam.Public);

                Assert.True(made.IsNew);
                Assert.False(again.IsNew);
                // GetGroups must also list the team under the display name first given, not the
                // lower-case one.
                Assert.Equal(made.Id, again.Id);
                Assert.Contains(await provider.GetGroups(_ms), g => g.Id == made.Id && g.DisplayName == "Project Site");
            }
        }
    }
}

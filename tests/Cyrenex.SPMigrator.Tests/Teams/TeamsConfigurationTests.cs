/*
 * Checks two parts of the team configuration step: the data provider's owner handling against a
 * local Graph server, and the conversations flag on a channel row. Each instance starts its own
 * server and points GraphSettings at it. It resolves the migration factory once, from a scope
 * holding a config package that has only a logger, and the tests draw their providers from that
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using GraphHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The team configuration step of the Teams to Teams wizard: before the source teams are read, the
    /// signed-in user is made an owner of the teams it doesn't own (Graph stand-in on this machine).
    /// </summary>
    public class TeamsConfigurationTests : IDisposable
    {
        /// <summary>
        /// Each instance adds two to this value, so the first listens on 8802 and the next on 8804,
        /// and concurrent instances never share a port.
        /// </summary>
        private static int _port = 8800;
        private readonly GraphServer _graph;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        private readonly MicrosoftConnection _ms = new MicrosoftConnection { DisplayableId = "admin@contoso.test", TenantName = "contoso", PrivateAccessToken = "graph-token" };

        public TeamsConfigurationTests()
        {
            // Interlocked.Add returns the value after adding, so the starting value itself is
            // never used.
            int port = Interlocked.Add(ref _port, 2);
            _graph = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            GraphSettings.BaseUrl = _graph.BaseUrl;
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            var config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _graph.Stop();
        }

        [Fact]
        public void CurrentUserIsAddedAsTemporaryOwnerOnlyWhereItIsNotOwnerYet()
        {
            var admin = _graph.AddUser("Admin", "admin@contoso.test");
            // The signed-in user is who the provider treats as the current user in the calls
            // below.
            _graph.SignedInUserId = (string)admin["id"];
            string owned = (string)_graph.AddTeam("Sales")["id"];
            string other = (string)_graph.AddTeam("Legal")["id"];
            using (var provider = _factory.GetInstance<ITeamsDataProvider>())
            {
                // Making the admin an owner of one team first sets up both cases: a team it
                // already owns and one it doesn't. Wait blocks until the call ends.
                provider.AddOwnerIfNotExists(_ms, owned, (string)admin["id"]).Wait();

                // The result is keyed by team id, with one entry for each team passed in.
                var info = provider.AddCurrentUserToSelectedTeams(_ms, new List<string> { owned, other }).Result;

                // An existing owner is reported as an owner and isn't marked temporary, because
                // nothing had to be added.
                Assert.True(info[owned].IsTeamOwner);
                Assert.False(info[owned].IsTemporaryOwner);
                // The user wasn't an owner of the other team before the call, so it is flagged
                // temporary and now appears among that team's members.
                Assert.False(info[other].IsTeamOwner);
                Assert.True(info[other].IsTemporaryOwner);
                Assert.Contains(_graph.Items($"teams/{other}/members"), m => (string)m["userId"] == (string)admin["id"]);
            }
        }

        // A channel row's conversations box: ticked, the importers bring its conversations over (Enable); cleared, they don't.
        [Fact]
        public void TickingAChannelsConversationsEnablesTheirMigration()
        {
            // Starting from false means the next assertion checks the value derived from the flag.
            var row = new ChannelResource { CanMigrateConversations = false };
            Assert.Equal(ConversationsMigrateAs.Disable, row.ConversationsMigrateAs);
            // Setting the flag afterwards must also change the derived value, so it follows the
            // setter and not only construction.
            row.CanMigrateConversations = true;
            Assert.Equal(ConversationsMigrateAs.Enable, row.ConversationsMigrateAs);
        }
    }
}

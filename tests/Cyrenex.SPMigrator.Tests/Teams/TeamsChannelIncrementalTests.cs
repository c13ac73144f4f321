/*
 * Seeds a local Graph server with a source team, an empty destination team and one source channel
 * that holds two posts, one before and one after a cut-off time. It then runs the Teams to Teams
 * channel importer with incremental load on and checks which posts reach the destination. The
 * constructor starts the server, points GraphSettings at it and builds the container. The test
 * resolves the factory from a scope that holds its own config package, and Dispose tears the
 * container and server down.
 */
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
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using GraphHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>A Teams to Teams channels run with incremental load copies only the posts after the start date.</summary>
    public class TeamsChannelIncrementalTests : IDisposable
    {
        /// <summary>
        /// Shared by every instance, and each constructor takes the next value: the first instance
        /// listens on 24801 and the next on 24802.
        /// </summary>
        private static int _port = 24800;
        private readonly GraphServer _graph;
        private readonly IContainer _container;

        public TeamsChannelIncrementalTests()
        {
            // Interlocked keeps two constructors that run at once from getting the same port.
            _graph = GraphServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}/v1.0");
            GraphSettings.BaseUrl = _graph.BaseUrl;
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _graph.Stop();
        }

        [Fact]
        public async Task OnlyPostsAfterTheStartDateAreCopied()
        {
            var ms = new MicrosoftConnection { DisplayableId = "admin@contoso.test", TenantName = "contoso", PrivateAccessToken = "graph-token" };
            var config = new MigrationConfigPackage
            {
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { MicrosoftConnections = new List<MicrosoftConnection> { ms } },
                DestinationConnection = new Connection { MicrosoftConnections = new List<MicrosoftConnection> { ms } }
            };
            var user = _graph.AddUser("Ann", "ann@contoso.test");
            var source = _graph.AddTeam("Sales");
            var dest = _graph.AddTeam("Sales EU");
            var channel = _graph.AddChannel((string)source["id"], "Leads");
            string messages = $"teams/{source["id"]}/channels/{channel["id"]}/messages";
            _graph.AddMessage(messages, (string)user["id"], "old", new DateTime(2020, 1, 1, 9, 0, 0, DateTimeKind.Utc));
            _graph.AddMessage(messages, (string)user["id"], "new", new DateTime(2020, 3, 1, 9, 0, 0, DateTimeKind.Utc));
            // Registering the config in a child scope lets components resolved there receive this
            // package and its source and destination connections.
            var factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();

            // Source and destination use the same connection, so both teams live on this one
            // server.
            using (var importer = factory.GetInstance<ITeamsToTeamsImporter>())
                await importer.StartChannelsMigration(new List<ChannelConfiguredResource>
                {
                    new ChannelConfiguredResource
                    {
                        id = (string)channel["id"], ChannelName = "Leads", CanMigrate = true, CanMigrateConversations = true, ConversationsMigrateAs = ConversationsMigrateAs.Post,
                        IsIncrementalLoadEnabled = true, MigrationStartDate = new DateTime(2020, 2, 1, 0, 0, 0, DateTimeKind.Utc)
                    }
                }, (string)source["id"], null, (string)dest["id"], null);

            // Single also fails if the importer made more than one channel with the source
            // channel's name.
            var destChannel = _graph.Items($"teams/{dest["id"]}/channels").Single(c => (string)c["displayName"] == "Leads");
            // Comparing whole sequences shows that the earlier post was skipped and that no other
            // message was written.
            Assert.Equal(new[] { "new" }, _graph.Items($"teams/{dest["id"]}/channels/{destChannel["id"]}/messages").Select(m => (string)m["body"]["content"]));
        }
    }
}

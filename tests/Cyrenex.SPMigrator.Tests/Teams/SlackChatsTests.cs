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
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using GraphHost;
using SlackHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The Slack chats jobs as the chat wizards join them: the chats explorer lists the direct chats
    /// through the Slack client, and each user's chats go to Teams as that user.
    /// </summary>
    public class SlackChatsTests : IDisposable
    {
        /// <summary>
        /// Each constructor claims the next two ports from this shared counter: Graph on the first,
        /// Slack on the second.
        /// </summary>
        private static int _port = 21800;
        private readonly GraphServer _graph;
        private readonly SlackServer _slack;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        /// <summary>
        /// Items reported through ItemTransferred, with the mode dropped; the handler adds to this
        /// list only while holding a lock on it.
        /// </summary>
        private readonly List<TransferredItem> _rows = new List<TransferredItem>();

        public SlackChatsTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _graph = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            _slack = SlackServer.Start($"http://127.0.0.1:{port + 1}/api");
            GraphSettings.BaseUrl = _graph.BaseUrl;
            SlackSettings.BaseUrl = _slack.BaseUrl;
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            // The handler is attached before the factory is resolved, so the services built from
            // this config report into _rows.
            _config.ItemTransferred += (item, mode) => { lock (_rows) _rows.Add(item); };
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _graph.Stop();
            _slack.Stop();
        }

        [Fact]
        public void AUsersDirectChatListedByTheExplorerBecomesATeamsChat()
        {
            _graph.AddUser("Ann", "ann@contoso.test");
            _graph.AddUser("Bob", "bob@contoso.test");
            var ann = _slack.AddUser("ann", "ann@contoso.test");
            var bob = _slack.AddUser("bob", "bob@contoso.test");
            // One conversation between Ann and Bob, with one message from Ann. Both users also
            // exist in Graph under the same addresses.
            var dm = _slack.AddConversation(null, false, true, (string)ann["id"], (string)bob["id"]);
            _slack.AddMessage((string)dm["id"], (string)ann["id"], "hi");
            var slackConnection = SlackConnection();

            List<SlackConversation> chats;
            using (var client = new SlackClient(slackConnection))
            {
                // GetAllUserChats needs the workspace users, and LoadMembers fills each chat's
                // Members from that same list, so the three calls run in this order.
                var users = client.GetWorkSpaceUsers();
                chats = client.GetAllUserChats(users).Item1;
                client.LoadMembers(chats, users);
            }
            // Exactly one chat is listed, named bob, and its members sorted by name must be ann
            // and bob.
            var chat = Assert.Single(chats);
            Assert.Equal("bob", chat.Name);
            Assert.Equal(new[] { "ann", "bob" }, chat.Members.Select(m => m.Name).OrderBy(n => n));

            // The chats screen names each chat through its Conversation only.
            var user = new SKUserMigrationInfo
            {
                SlackUserConnection = slackConnection,
                MicrosoftConnection = new MicrosoftConnection { DisplayableId = "ann@contoso.test", PrivateAccessToken = "ann-token" },
                ChatMigrationInfo = new List<SKChatMigrationInfo> { new SKChatMigrationInfo { Conversation = chat, CanMigrateConversationsAsPosts = true } }
            };
            // Wait blocks this synchronous test until the returned task finishes, and the migrator
            // is disposed right after.
            using (var migrator = _factory.GetInstance<ISKSlackDMMigrator>())
                migrator.StartUsersDMsMigrations(Job(slackConnection), new List<SKUserMigrationInfo> { user }).Wait();

            // Single fails unless exactly one Teams chat exists, and that chat must hold one
            // message whose body is the Slack text.
            var created = _graph.Items("chats").Single();
            Assert.Equal("hi", (string)_graph.Items($"chats/{created["id"]}/messages").Single()["body"]["content"]);
        }

        [Fact]
        public void AUserWithoutAStoredSignInIsReportedAndTheNextUserGoesOn()
        {
            _graph.AddUser("Ann", "ann@contoso.test");
            _graph.AddUser("Bob", "bob@contoso.test");
            var ann = _slack.AddUser("ann", "ann@contoso.test");
            var bob = _slack.AddUser("bob", "bob@contoso.test");
            var dm = _slack.AddConversation(null, false, true, (string)ann["id"], (string)bob["id"]);
            _slack.AddMessage((string)dm["id"], (string)bob["id"], "hello");
            var slackConnection = SlackConnection();
            // Here the chat is given by Id and Name alone, with no loaded Conversation, and both
            // users share this one list.
            var chat = new List<SKChatMigrationInfo> { new SKChatMigrationInfo { Id = (string)dm["id"], Name = "ann-bob" } };

            // The licensed web API refused the stored sign-ins: the chat wizard leaves such a
            // user's Microsoft 365 connection without a token.
            var refused = new SKUserMigrationInfo { SlackUserConnection = slackConnection, MicrosoftConnection = new MicrosoftConnection { DisplayableId = "bob@contoso.test" }, ChatMigrationInfo = chat };
            // The user without a token comes first, so a chat created for the second user shows
            // that the first failure did not end the run.
            var signedIn = new SKUserMigrationInfo { SlackUserConnection = slackConnection, MicrosoftConnection = new MicrosoftConnection { DisplayableId = "ann@contoso.test", PrivateAccessToken = "ann-token" }, ChatMigrationInfo = chat };
            using (var migrator = _factory.GetInstance<ISKSlackDMMigrator>())
                migrator.StartUsersDMsMigrations(Job(slackConnection), new List<SKUserMigrationInfo> { refused, signedIn }).Wait();

            // The failure arrives as a transferred item titled with the refused user's
            // DisplayableId and marked Failed.
            Assert.Contains(_rows, r => r.Title == "bob@contoso.test" && r.Status == ItemMigrationStatus.Failed);
            // Only the signed-in user's run creates a chat, and the refused user leaves none in
            // Graph.
            Assert.Single(_graph.Items("chats"));
        }

        private SlackConnection SlackConnection()
        {
            _slack.Tokens["xoxp-admin"] = "U-admin";
            return new SlackConnection { SlackToken = "xoxp-admin", WorkSpace = new SlackWorkSpace { Id = "T0001", Name = "Workspace" } };
        }

        /// <summary>
        /// The job carries the same Slack connection as each user, plus an admin Microsoft
        /// connection separate from the per-user ones.
        /// </summary>
        private static SlackMigrationInfo Job(SlackConnection slackConnection) => new SlackMigrationInfo
        {
            SlackConnection = slackConnection,
            MicrosoftConnection = new MicrosoftConnection { DisplayableId = "admin@contoso.test", PrivateAccessToken = "graph-token" }
        };
    }
}

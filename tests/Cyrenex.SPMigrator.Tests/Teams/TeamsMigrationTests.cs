/*
 * Runs the Teams importers and the Slack chat migrator end to end against local Graph and Slack
 * servers. File tests also start a SharePoint server at the root URL the Graph server reports.
 * Each instance starts both servers on a pair of ports, points GraphSettings and SlackSettings at
 * them, and resolves the factory from a scope holding a config package whose ItemTransferred event
 * fills _rows. Tests seed the servers, call an importer and block on its task. They then read the
 * servers' stored items, and sometimes _rows, to check teams, channels, members, messages and
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using GraphHost;
using SharePointHost;
using SlackHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The Teams jobs as a run gets their services from its factory, against the Graph and Slack
    /// stand-ins listening on this machine at the addresses the settings name.
    /// </summary>
    public class TeamsMigrationTests : IDisposable
    {
        /// <summary>
        /// Each instance adds two: the first gets 8102 for Graph and 8103 for Slack, so no two
        /// instances share either port.
        /// </summary>
        private static int _port = 8100;
        private readonly GraphServer _graph;
        private readonly SlackServer _slack;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        /// <summary>
        /// The same connection serves as both source and destination in the Teams to Teams tests,
        /// so both sides are this one Graph server.
        /// </summary>
        private readonly MicrosoftConnection _ms = new MicrosoftConnection { DisplayableId = "admin@contoso.test", TenantName = "contoso", PrivateAccessToken = "graph-token" };
        /// <summary>
        /// Holds every item the run reports, so tests can check the status of each item, such as a
        /// copied file or an unmatched Slack member.
        /// </summary>
        private readonly List<TransferredItem> _rows = new List<TransferredItem>();

        public TeamsMigrationTests()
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
            // Additions are locked so that items reported at the same time don't corrupt the list;
            // tests read it only after the run's task has finished.
            _config.ItemTransferred += (item, mode) => { lock (_rows) _rows.Add(item); };
            // The scope holds this same package instance, so mappings a test sets on _config after
            // construction still reach the run.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _graph.Stop();
            _slack.Stop();
        }

        [Fact]
        public void SharePointLibraryBecomesAChannelWhoseFolderIsTheDestination()
        {
            var team = _graph.AddTeam("Finance");
            using (var importer = _factory.GetInstance<ISKSharepointToTeamsImporter>())
            {
                // Result blocks until the returned info is ready; the library item is created as a
                // channel under its custom name.
                var info = importer.StartChannelMigration(_ms, (string)team["id"], new SPToTeamsCopyOptionsMessage
                {
                    TeamMigrationItem = new TeamLibraryItem { CustomName = "Budgets", SPObjectMigrateAs = SPObjectMigrateAs.Channel }
                }).Result;

                Assert.True(info.IsNewChannel);
                // The channel's URL is a folder with the channel's name in the Shared Documents
                // library of the site named after the team.
                Assert.Equal(_graph.SharePointRootUrl + "/sites/Finance/Shared Documents/Budgets", info.Channel.Url);
                Assert.Contains(_graph.Items($"teams/{team["id"]}/channels"), c => (string)c["displayName"] == "Budgets");
            }
        }

        [Fact]
        public void TeamsToTeamsCreatesTheTeamAndCopiesPostsWithRepliesInOrder()
        {
            var user = _graph.AddUser("Ann", "ann@contoso.test");
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            // The mappings step mapped Ann to Bob: her posts are Bob's in the destination team.
            _config.PeopleOrGroupMappings = new List<SKPeopleOrGroupInfo>
            {
                new SKPeopleOrGroupInfo { SourceUserOrGroup = new SKPeopleOrGroupInfo { Email = "ann@contoso.test" }, DestUserOrGroup = new SKPeopleOrGroupInfo { LoginName = "bob@contoso.test" } }
            };
            var source = _graph.AddTeam("Sales");
            var channel = _graph.AddChannel((string)source["id"], "Leads");
            string messages = $"teams/{source["id"]}/channels/{channel["id"]}/messages";
            // The post is kept so its id can address the replies collection, which makes the next
            // message a reply to it.
            var post = _graph.AddMessage(messages, (string)user["id"], "first", new DateTime(2020, 1, 1, 9, 0, 0, DateTimeKind.Utc));
            _graph.AddMessage($"{messages}/{post["id"]}/replies", (string)user["id"], "answer", new DateTime(2020, 1, 1, 10, 0, 0, DateTimeKind.Utc));

            // No team named Sales EU exists yet, so the run must create one under DestinationName.
            using (var importer = _factory.GetInstance<ITeamsToTeamsImporter>())
                importer.StartTeamsToTeamsMigration(new List<TeamConfiguredResource>
                {
                    new TeamConfiguredResource
                    {
                        Id = (string)source["id"], TeamName = "Sales", DestinationName = "Sales EU", CanMigrate = true,
                        Channels = new List<ChannelConfiguredResource>
                        {
                            new ChannelConfiguredResource { id = (string)channel["id"], ChannelName = "Leads", CanMigrate = true, CanMigrateConversations = true, ConversationsMigrateAs = ConversationsMigrateAs.Post }
                        }
                    }
                }, _ms, _ms).Wait();

            // Found by display name; Single also fails if more than one team with that name was
            // made.
            var dest = _graph.Items("teams").Single(t => (string)t["displayName"] == "Sales EU");
            var destChannel = _graph.Items($"teams/{dest["id"]}/channels").Single(c => (string)c["displayName"] == "Leads");
            // Single shows the reply was not copied as a separate top-level message.
            var copied = _graph.Items($"teams/{dest["id"]}/channels/{destChannel["id"]}/messages").Single();
            Assert.Equal("first", (string)copied["body"]["content"]);
            // The stored time is converted to UTC before it is compared with the source post's
            // creation time.
            Assert.Equal(new DateTime(2020, 1, 1, 9, 0, 0, DateTimeKind.Utc), ((DateTime)copied["createdDateTime"]).ToUniversalTime());
            // The author is the mapped destination user rather than the source author, because of
            // the mapping set above.
            Assert.Equal((string)bob["id"], (string)copied["from"]["user"]["id"]);
            // The reply sits under the copied post, so the thread is kept.
            Assert.Equal("answer", (string)_graph.Items($"teams/{dest["id"]}/channels/{destChannel["id"]}/messages/{copied["id"]}/replies").Single()["body"]["content"]);
        }

        [Fact]
        public void FileSystemFolderBecomesANewTeamWhoseChannelFolderGetsTheFiles()
        {
            // A folder becomes a team the tenant lacks: Graph makes its site, where the files land.
            var site = SharePointServer.Start(_graph.SharePointRootUrl);
            // A unique parent directory under the temp path keeps runs apart and is what the
            // finally block deletes; the folder's own name is the channel name.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Contracts");
            // The file sits one level down, so the test can check whether that subfolder is kept.
            Directory.CreateDirectory(Path.Combine(folder, "2020"));
            File.WriteAllText(Path.Combine(folder, "2020", "nda.txt"), "signed");
            try
            {
                using (var importer = _factory.GetInstance<ISKFileSystemToTeamsImporter>())
                    importer.StartFileSystemToTeamsMigration(new List<TeamConfiguredResource>
                    {
                        new TeamConfiguredResource
                        {
                            // The team has no Id, so it is new; the channel's id is the local
                            // folder path to copy.
                            TeamName = "NewLegal", TeamGroupAliasName = "NewLegal", CanMigrate = true,
                            Channels = new List<ChannelConfiguredResource> { new ChannelConfiguredResource { id = folder, ChannelName = "Contracts", CanMigrate = true } }
                        }
                    }, _ms).Wait();

                var team = _graph.Items("teams").Single(t => (string)t["displayName"] == "NewLegal");
                Assert.Contains(_graph.Items($"teams/{team["id"]}/channels"), c => (string)c["displayName"] == "Contracts");
                // The site is found under the root at the team's name, where the importer placed
                // the files.
                var list = site.GetWeb(_graph.SharePointRootUrl + "/sites/NewLegal").GetListByUrl("Shared Documents");
                // The subfolder is kept under the channel folder, because merging nested folders
                // isn't set here.
                Assert.Equal("signed", System.Text.Encoding.UTF8.GetString(list.GetItemByUrl("/sites/NewLegal/Shared Documents/Contracts/2020/nda.txt").File.Content));
                // The run also reports the file as a transferred item with a success status.
                Assert.Contains(_rows, r => r.Title == "nda.txt" && r.Status == ItemMigrationStatus.Success);
            }
            finally
            {
                site.Stop();
                // Deletes the unique directory with everything under it, not just the channel
                // folder.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void TeamsToTeamsMovesEveryTeamWithItsChannelsAndMembers()
        {
            var ann = _graph.AddUser("Ann", "ann@contoso.test");
            var sales = _graph.AddTeam("Sales");
            var legal = _graph.AddTeam("Legal");
            _graph.AddChannel((string)sales["id"], "Leads");
            _graph.AddChannel((string)legal["id"], "Cases");
            // Adds a member to the source team through a direct Graph call, with the owner role
            // and a bind to the user's entry.
            using (var client = new GraphBaseClient(_ms, null))
                client.PostAsync($"teams/{legal["id"]}/members", new Newtonsoft.Json.Linq.JObject { ["roles"] = new Newtonsoft.Json.Linq.JArray("owner"), ["user@odata.bind"] = $"{_graph.BaseUrl}/users('{ann["id"]}')" }).Wait();

            // The configuration step lists both teams; their channels were never opened (Channels null).
            using (var importer = _factory.GetInstance<ITeamsToTeamsImporter>())
                importer.StartTeamsToTeamsMigration(new List<TeamConfiguredResource>
                {
                    new TeamConfiguredResource { Id = (string)sales["id"], TeamName = "Sales", DestinationName = "Sales EU", CanMigrate = true },
                    new TeamConfiguredResource { Id = (string)legal["id"], TeamName = "Legal", DestinationName = "Legal EU", CanMigrate = true }
                }, _ms, _ms).Wait();

            // Both destination teams must exist, one for each configured team.
            var salesEu = _graph.Items("teams").Single(t => (string)t["displayName"] == "Sales EU");
            var legalEu = _graph.Items("teams").Single(t => (string)t["displayName"] == "Legal EU");
            // Channels were null in the configuration, yet these channels appear, so the run took
            // them from the source teams.
            Assert.Contains(_graph.Items($"teams/{salesEu["id"]}/channels"), c => (string)c["displayName"] == "Leads");
            Assert.Contains(_graph.Items($"teams/{legalEu["id"]}/channels"), c => (string)c["displayName"] == "Cases");
            // Single: the destination team has exactly one member, the source's, and its owner
            // role is kept.
            var member = _graph.Items($"teams/{legalEu["id"]}/members").Single();
            Assert.Equal((string)ann["id"], (string)member["userId"]);
            Assert.Equal("owner", (string)member["roles"][0]);
        }

        [Fact]
        public void TeamsToTeamsMergesIntoTheTeamWhoseAliasTheConfigurationStepFound()
        {
            var sales = _graph.AddTeam("Sales");
            var vertrieb = _graph.AddTeam("Vertrieb");
            _graph.AddChannel((string)sales["id"], "Leads");

            using (var importer = _factory.GetInstance<ITeamsToTeamsImporter>())
                importer.StartTeamsToTeamsMigration(new List<TeamConfiguredResource>
                {
                    new TeamConfiguredResource { Id = (string)sales["id"], TeamName = "Sales", DestinationName = "Sales EU", TeamGroupAliasName = "Vertrieb", CanMigrate = true }
                }, _ms, _ms).Wait();

            // No team under DestinationName is created.
            Assert.DoesNotContain(_graph.Items("teams"), t => (string)t["displayName"] == "Sales EU");
            // The source channel is added to the existing team.
            Assert.Contains(_graph.Items($"teams/{vertrieb["id"]}/channels"), c => (string)c["displayName"] == "Leads");
        }

        [Fact]
        public void ChannelFilesAreFlattenedAndItsConversationSavedAsAPageWithoutPosts()
        {
            // Started at the root URL Graph reports, so the team sites the run reads and writes
            // are served here.
            var site = SharePointServer.Start(_graph.SharePointRootUrl);
            try
            {
                var user = _graph.AddUser("Ann", "ann@contoso.test");
                var source = _graph.AddTeam("Sales");
                var channel = _graph.AddChannel((string)source["id"], "Leads");
                _graph.AddMessage($"teams/{source["id"]}/channels/{channel["id"]}/messages", (string)user["id"], "first");
                // The source team's site is already on this server; the channel's files sit in a
                // folder with the channel's name, with one nested subfolder.
                var docs = site.FindWeb("/sites/Sales").GetListByUrl("Shared Documents");
                docs.AddFolder("/sites/Sales/Shared Documents", "Leads");
                docs.AddFolder("/sites/Sales/Shared Documents/Leads", "2020");
                docs.SaveFile("/sites/Sales/Shared Documents/Leads/2020/q1.txt", System.Text.Encoding.UTF8.GetBytes("q1"), null);

                using (var importer = _factory.GetInstance<ITeamsToTeamsImporter>())
                    importer.StartTeamsToTeamsMigration(new List<TeamConfiguredResource>
                    {
                        new TeamConfiguredResource
                        {
                            // The channel asks for files with nested folders merged and for its
                            // conversation as HTML rather than posts.
                            Id = (string)source["id"], TeamName = "Sales", DestinationName = "SalesEU", CanMigrate = true,
                            Channels = new List<ChannelConfiguredResource>
                            {
                                new ChannelConfiguredResource { id = (string)channel["id"], ChannelName = "Leads", CanMigrate = true, CanMigrateFiles = true, CanMergeNestedFolder = true, CanMigrateConversations = true, ConversationsMigrateAs = ConversationsMigrateAs.Html }
                            }
                        }
                    }, _ms, _ms).Wait();

                var dest = _graph.Items("teams").Single(t => (string)t["displayName"] == "SalesEU");
                var destChannel = _graph.Items($"teams/{dest["id"]}/channels").Single(c => (string)c["displayName"] == "Leads");
                // HTML mode writes no messages to the destination channel.
                Assert.Empty(_graph.Items($"teams/{dest["id"]}/channels/{destChannel["id"]}/messages"));
                var library = site.FindWeb("/sites/SalesEU").GetListByUrl("Shared Documents");
                // The nested subfolder is dropped, and the file lands directly in the channel
                // folder.
                Assert.Equal("q1", System.Text.Encoding.UTF8.GetString(library.GetItemByUrl("/sites/SalesEU/Shared Documents/Leads/q1.txt").File.Content));
                // The conversation becomes an HTML file named after the channel that holds the
                // post text.
                Assert.Contains("first", System.Text.Encoding.UTF8.GetString(library.GetItemByUrl("/sites/SalesEU/Shared Documents/Leads/Leads.html").File.Content));
            }
            finally
            {
                site.Stop();
            }
        }

        /// <summary>
        /// Registers the token with the Slack server under an admin user id, so calls made with it
        /// are accepted. Team is optional, and chat migrations pass none.
        /// </summary>
        private SlackMigrationInfo SlackJob(SKTenantGroup team = null)
        {
            _slack.Tokens["xoxp-admin"] = "U-admin";
            return new SlackMigrationInfo
            {
                SlackConnection = new SlackConnection { SlackToken = "xoxp-admin", WorkSpace = new SlackWorkSpace { Id = "T0001", Name = "Workspace" } },
                MicrosoftConnection = _ms,
                Team = team
            };
        }

        [Fact]
        public void SlackChannelBecomesAChannelWithThreadsAndMatchedMembers()
        {
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            var team = _graph.AddTeam("Engineering");
            var slackBob = _slack.AddUser("bob", "BOB@contoso.test");
            var slackEve = _slack.AddUser("eve", "eve@elsewhere.test");
            // Both Slack users are members of the conversation, but only one has a tenant account.
            var general = _slack.AddConversation("dev", false, false, (string)slackBob["id"], (string)slackEve["id"]);
            // The text contains angle brackets so the test can check how they appear in the post
            // body.
            var top = _slack.AddMessage((string)general["id"], (string)slackBob["id"], "deploy <now>");
            // Passing the first message's ts makes this message a reply in that thread.
            _slack.AddMessage((string)general["id"], (string)slackEve["id"], "done", (string)top["ts"]);

            var job = SlackJob(new SKTenantGroup { Id = (string)team["id"] });
            // Adds a note naming the Slack author to each copied post.
            job.CanShowMigratedFromMsg = true;
            using (var importer = _factory.GetInstance<ISlackToTeamsImporter>())
                importer.MigrateChannels(new List<ChannelConfiguredResource>
                {
                    new ChannelConfiguredResource { id = (string)general["id"], ChannelName = "dev", CanMigrate = true, CanMigrateConversations = true, ConversationsMigrateAs = ConversationsMigrateAs.Post }
                }, job).Wait();

            var channel = _graph.Items($"teams/{team["id"]}/channels").Single(c => (string)c["displayName"] == "dev");
            var post = _graph.Items($"teams/{team["id"]}/channels/{channel["id"]}/messages").Single();
            // The brackets are HTML-escaped and are followed by a line break and an italic note
            // with the Slack user name.
            Assert.StartsWith("deploy &lt;now&gt;<br/><i>Migrated from Slack: posted by bob", (string)post["body"]["content"]);
            // The post is credited to the tenant user matched by email, although the Slack address
            // differs in case.
            Assert.Equal((string)bob["id"], (string)post["from"]["user"]["id"]);
            // The threaded message is copied as a reply under the post.
            Assert.Single(_graph.Items($"teams/{team["id"]}/channels/{channel["id"]}/messages/{post["id"]}/replies"));
            // Bob joins by his email (any case); Eve has no tenant account and is reported.
            Assert.Equal(new[] { (string)bob["id"] }, _graph.Items($"teams/{team["id"]}/members").Select(m => (string)m["userId"]));
            // The unmatched member is reported by a warning row titled with the Slack user name.
            Assert.Contains(_rows, r => r.Title == "eve" && r.Status == ItemMigrationStatus.Warning);
        }

        [Fact]
        public void SlackMembersJoinAsTheirMappedUsersAndTheOthersAreInvited()
        {
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            var team = _graph.AddTeam("Engineering");
            var slackBob = _slack.AddUser("bob", "bob@old.test");
            var slackEve = _slack.AddUser("eve", "eve@elsewhere.test");
            var dev = _slack.AddConversation("dev", false, false, (string)slackBob["id"], (string)slackEve["id"]);
            // The mappings step mapped Slack's bob to the tenant's Bob.
            _config.PeopleOrGroupMappings = new List<SKPeopleOrGroupInfo>
            {
                new SKPeopleOrGroupInfo { SourceUserOrGroup = new SKPeopleOrGroupInfo { NameOrId = (string)slackBob["id"], Email = "bob@old.test" }, DestUserOrGroup = new SKPeopleOrGroupInfo { LoginName = "bob@contoso.test" } }
            };
            var job = SlackJob(new SKTenantGroup { Id = (string)team["id"] });
            // Members without a tenant account are invited instead of only being reported.
            job.CanAddNonExistingMembers = true;

            using (var importer = _factory.GetInstance<ISlackToTeamsImporter>())
                importer.MigrateChannels(new List<ChannelConfiguredResource> { new ChannelConfiguredResource { id = (string)dev["id"], ChannelName = "dev", CanMigrate = true } }, job).Wait();

            // The unmatched member now exists in the tenant as a guest user with the Slack email.
            var guest = _graph.Items("users").Single(u => (string)u["mail"] == "eve@elsewhere.test");
            Assert.Equal("Guest", (string)guest["userType"]);
            // Sequence equality checks that the mapped user joins first, then the guest, and no
            // one else.
            Assert.Equal(new[] { (string)bob["id"], (string)guest["id"] }, _graph.Items($"teams/{team["id"]}/members").Select(m => (string)m["userId"]));
        }

        [Fact]
        public void SlackChatsGoIntoTheChosenChatOrANewGroupChatOfTheirTopic()
        {
            var ann = _graph.AddUser("Ann", "ann@contoso.test");
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            var slackAnn = _slack.AddUser("ann", "ann@contoso.test");
            var slackBob = _slack.AddUser("bob", "bob@contoso.test");
            // An unnamed conversation between the two Slack users is the source for both chat
            // entries below.
            var dm = _slack.AddConversation(null, false, true, (string)slackAnn["id"], (string)slackBob["id"]);
            _slack.AddMessage((string)dm["id"], (string)slackAnn["id"], "hi");
            string existing;
            using (var client = new GraphBaseClient(_ms, null))
                existing = (string)client.PostAsync("chats", new Newtonsoft.Json.Linq.JObject { ["chatType"] = "group", ["topic"] = "Project" }).Result["id"];

            using (var migrator = _factory.GetInstance<ISKSlackDMMigrator>())
                migrator.StartChatsMigrations(SlackJob(), new List<SKChatMigrationInfo>
                {
                    new SKChatMigrationInfo { Id = (string)dm["id"], ChatType = ChatType.GroupChat, Chat = new SKChat { Id = existing, Topic = "Project" }, CanMigrateConversationsAsPosts = true },
                    new SKChatMigrationInfo { Id = (string)dm["id"], ChatType = ChatType.GroupChat, Chat = new SKChat { Topic = "Ann and Bob" } }
                }).Wait();

            // The message is copied into the existing chat.
            Assert.Equal("hi", (string)_graph.Items($"chats/{existing}/messages").Single()["body"]["content"]);
            // Exactly one chat exists besides the existing one, so the first entry reused the
            // existing chat and did not make a new one.
            var created = _graph.Items("chats").Single(c => (string)c["id"] != existing);
            Assert.Equal("group", (string)created["chatType"]);
            Assert.Equal("Ann and Bob", (string)created["topic"]);
            // Its messages were not chosen.
            Assert.Empty(_graph.Items($"chats/{created["id"]}/messages"));
        }

        [Fact]
        public void SlackDirectChatBecomesATeamsChat()
        {
            var ann = _graph.AddUser("Ann", "ann@contoso.test");
            var bob = _graph.AddUser("Bob", "bob@contoso.test");
            var slackAnn = _slack.AddUser("ann", "ann@contoso.test");
            var slackBob = _slack.AddUser("bob", "bob@contoso.test");
            var dm = _slack.AddConversation(null, false, true, (string)slackAnn["id"], (string)slackBob["id"]);
            _slack.AddMessage((string)dm["id"], (string)slackAnn["id"], "hi");

            using (var migrator = _factory.GetInstance<ISKSlackDMMigrator>())
                migrator.StartChatsMigrations(SlackJob(), new List<SKChatMigrationInfo> { new SKChatMigrationInfo { Id = (string)dm["id"], CanMigrate = true, CanMigrateConversationsAsPosts = true } }).Wait();

            // Single: exactly one chat was created.
            var chat = _graph.Items("chats").Single();
            Assert.Equal("oneOnOne", (string)chat["chatType"]);
            Assert.Equal("hi", (string)_graph.Items($"chats/{chat["id"]}/messages").Single()["body"]["content"]);
        }

        [Fact]
        public void ARevokedSlackTokenFailsTheJob()
        {
            var team = _graph.AddTeam("Ops");
            var job = SlackJob(new SKTenantGroup { Id = (string)team["id"] });
            // This token is not registered with the Slack server, unlike the one SlackJob sets up.
            job.SlackConnection.SlackToken = "revoked";
            using (var importer = _factory.GetInstance<ISlackToTeamsImporter>())
                Assert.Throws<AggregateException>(() => importer.MigrateChannels(new List<ChannelConfiguredResource>
                {
                    new ChannelConfiguredResource { id = "C1", ChannelName = "x", CanMigrate = true }
                }, job).Wait());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// Brings Slack direct chats into Teams chats: the chat's members are matched to tenant users (the
    /// run's mappings, else by email); the chat chosen for it (Chat: an existing chat, or a new
    /// group chat of that topic) or a new chat of its ChatType gets its messages when
    /// CanMigrateConversationsAsPosts, and its files go to the signed-in user's OneDrive when
    /// CanMigrateFiles. A new chat with fewer than two matched members is reported and skipped.
    /// </summary>
    public class SKSlackDMMigrator : SlackToTeamsImporter, ISKSlackDMMigrator
    {
        public SKSlackDMMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// The Slack users to map (the given ones, else the members of the given chats, each once)
        /// paired with the tenant user of the same email; DestUserOrGroup stays null where none
        /// matches. Bots and deleted users are left out.
        /// </summary>
        public async Task<List<SKPeopleOrGroupInfo>> GetPreMappedUsers(SlackConnection slackConnection, MicrosoftConnection microsoftConnection,
            List<SlackConversation> conversations, List<SlackUser> slackUsers)
        {
            using (var client = NewClient(microsoftConnection))
            using (var slack = new SlackClient(slackConnection))
            {
                var users = slackUsers;
                if (users == null)
                {
                    var workspaceUsers = slack.GetUsers(true).ToDictionary(u => u.Id);
                    users = (conversations ?? new List<SlackConversation>())
                        .SelectMany(c => c.Members?.Select(m => m.Id) ?? slack.GetMembers(c.Id))
                        .Distinct()
                        .Select(id => workspaceUsers.TryGetValue(id, out var u) ? u : null)
                        .Where(u => u != null)
                        .ToList();
                }
                var tenantUsers = (await client.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
                return users.Where(u => !u.IsBot && !u.IsDeleted).Select(u =>
                {
                    var match = Match(u, tenantUsers);
                    return new SKPeopleOrGroupInfo
                    {
                        SourceUserOrGroup = new SKPeopleOrGroupInfo { Name = string.IsNullOrEmpty(u.RealName) ? u.Name : u.RealName, LoginName = u.Email ?? u.Id, NameOrId = u.Id, Email = u.Email, Type = "User" },
                        DestUserOrGroup = match == null ? null : new SKPeopleOrGroupInfo { Name = match.DisplayName, LoginName = match.UserPrincipalName, Email = match.Mail, Type = "User" }
                    };
                }).ToList();
            }
        }

        public async Task StartChatsMigrations(SlackMigrationInfo slackMigrationInfo, List<SKChatMigrationInfo> chats)
        {
            using (var client = NewClient(slackMigrationInfo.MicrosoftConnection))
            using (var slack = new SlackClient(slackMigrationInfo.SlackConnection))
            {
                var slackUsers = slack.GetUsers(true).ToDictionary(u => u.Id);
                var tenantUsers = (await client.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
                foreach (var chat in chats)
                {
                    // The chat screens name the Slack chat through its Conversation.
                    chat.Id = chat.Id ?? chat.Conversation?.Id;
                    chat.Name = chat.Name ?? chat.Conversation?.Name;
                    try
                    {
                        var members = slack.GetMembers(chat.Id).Select(id => Match(slackUsers.TryGetValue(id, out var u) ? u : null, tenantUsers))
                            .Where(u => u != null).GroupBy(u => u.Id).Select(g => g.First()).ToList();
                        string chatId = chat.Chat?.Id;
                        if (chatId == null)
                        {
                            if (members.Count < 2)
                            {
                                Report(chat.Name ?? chat.Id, null, SharePointSiteObject.TeamsChatsContents, MigrateAction.Skip, ItemMigrationStatus.Warning, "Fewer than two of its members have a tenant account");
                                continue;
                            }
                            // A one-on-one chat (as chosen, and of two members) or a group chat, with the chosen topic.
                            bool isOneOnOne = (chat.ChatType == ChatType.OneOnOne || chat.ChatType == ChatType.USER) && members.Count == 2;
                            var body = new JObject
                            {
                                ["chatType"] = isOneOnOne ? "oneOnOne" : "group",
                                ["members"] = new JArray(members.Select(m => new JObject
                                {
                                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                                    ["roles"] = new JArray("owner"),
                                    ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{m.Id}')"
                                }))
                            };
                            if (!isOneOnOne && !string.IsNullOrEmpty(chat.Chat?.Topic))
                                body["topic"] = chat.Chat.Topic;
                            chatId = (string)(await client.PostAsync("chats", body))["id"];
                        }
                        if (chat.CanMigrateConversationsAsPosts)
                            await ImportConversation(client, $"chats/{chatId}/messages", null, slack.GetMessages(chat.Id, Oldest(slackMigrationInfo)), slackUsers, tenantUsers, slackMigrationInfo);
                        if (chat.CanMigrateFiles)
                        {
                            // Files shared in a chat live in the sender's OneDrive, in "Microsoft Teams Chat Files".
                            string driveUrl = (string)(await client.GetAsync("me/drive"))["webUrl"];
                            CopyFiles(slack, slack.GetFiles(chat.Id), SiteConnection(slackMigrationInfo.MicrosoftConnection, driveUrl), driveUrl, driveUrl.TrimEnd('/') + "/Microsoft Teams Chat Files");
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        ReportError(chat.Name ?? chat.Id, SharePointSiteObject.TeamsChatsContents, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Per user, the chats go as StartChatsMigrations takes them, with the user's Slack sign-in
        /// and Microsoft 365 account in place of the job's (the job's when the user has none). A user
        /// whose chats cannot be read or posted is reported and the next user goes on.
        /// </summary>
        public async Task StartUsersDMsMigrations(SlackMigrationInfo slackMigrationInfo, List<SKUserMigrationInfo> users)
        {
            foreach (var user in users ?? new List<SKUserMigrationInfo>())
            {
                if (user?.ChatMigrationInfo == null || user.ChatMigrationInfo.Count == 0)
                    continue;
                var userJob = new SlackMigrationInfo
                {
                    SlackConnection = user.SlackUserConnection ?? slackMigrationInfo.SlackConnection,
                    MicrosoftConnection = user.MicrosoftConnection ?? slackMigrationInfo.MicrosoftConnection,
                    CanShowMigratedFromMsg = slackMigrationInfo.CanShowMigratedFromMsg,
                    IsIncrementalLoadEnabled = slackMigrationInfo.IsIncrementalLoadEnabled,
                    MigrationStartDate = slackMigrationInfo.MigrationStartDate,
                    NoOfDays = slackMigrationInfo.NoOfDays
                };
                try
                {
                    await StartChatsMigrations(userJob, user.ChatMigrationInfo);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(user.SlackUserConnection?.AdminUser?.Name ?? user.MicrosoftConnection?.DisplayableId, SharePointSiteObject.TeamsChatsContents, ex);
                }
            }
        }
    }
}

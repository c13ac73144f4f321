using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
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
    /// Brings Slack channels into teams: each configured channel becomes a channel (found by name
    /// or created), its Slack members join the team when the tenant has a user of the same email,
    /// and its conversations become posts and replies with their author and time.
    /// </summary>
    public class SlackToTeamsImporter : TeamsMigratorBase, ISlackToTeamsImporter
    {
        public SlackToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>Each team marked CanMigrate is found or created, then its channels are migrated into it.</summary>
        public async Task StartSlackToTeamsMigration(List<TeamConfiguredResource> teams, SlackMigrationInfo slackMigrationInfo)
        {
            using (var client = NewClient(slackMigrationInfo.MicrosoftConnection))
            {
                foreach (var team in teams.Where(t => t.CanMigrate))
                {
                    string name = string.IsNullOrEmpty(team.DestinationName) ? team.TeamName : team.DestinationName;
                    try
                    {
                        var (teamId, _) = await EnsureTeam(client, name, team.Description, team.KindOfTeam, team.TeamGroupAliasName);
                        await MigrateInto(client, teamId, team.Channels ?? new List<ChannelConfiguredResource>(), slackMigrationInfo);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        ReportError(name, SharePointSiteObject.Team, ex);
                    }
                }
            }
        }

        /// <summary>Channels into the job's destination team (SlackMigrationInfo.Team).</summary>
        public async Task MigrateChannels(List<ChannelConfiguredResource> channels, SlackMigrationInfo slackMigrationInfo)
        {
            if (slackMigrationInfo.Team == null)
                throw new ArgumentException("The job names no destination team.", nameof(slackMigrationInfo));
            using (var client = NewClient(slackMigrationInfo.MicrosoftConnection))
                await MigrateInto(client, slackMigrationInfo.Team.Id, channels, slackMigrationInfo);
        }

        private async Task MigrateInto(GraphBaseClient client, string teamId, List<ChannelConfiguredResource> channels, SlackMigrationInfo info)
        {
            using (var slack = new SlackClient(info.SlackConnection))
            {
                var slackUsers = slack.GetUsers(true).ToDictionary(u => u.Id);
                var tenantUsers = (await client.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
                foreach (var channel in channels.Where(c => c.CanMigrate))
                {
                    string name = string.IsNullOrEmpty(channel.DestinationName) ? channel.ChannelName : channel.DestinationName;
                    try
                    {
                        var target = await EnsureChannel(client, teamId, name, channel.Description, channel.KindOfChannel);
                        info.ChannelMigrationInfos?.Add(target);
                        await AddMembers(client, teamId, slack.GetMembers(channel.id), slackUsers, tenantUsers, info);
                        if (channel.CanMigrateConversations && channel.ConversationsMigrateAs != ConversationsMigrateAs.None && channel.ConversationsMigrateAs != ConversationsMigrateAs.Disable)
                            await ImportConversation(client, $"teams/{teamId}/channels/{target.Channel.Id}/messages", target.Channel.Url,
                                slack.GetMessages(channel.id, Oldest(info)), slackUsers, tenantUsers, info);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        ReportError(name, SharePointSiteObject.CHANNEL, ex);
                    }
                }
            }
        }

        /// <summary>With incremental load, messages after MigrationStartDate, or of the last NoOfDays days when that is above 0.</summary>
        public static DateTime? Oldest(SlackMigrationInfo info)
        {
            if (!info.IsIncrementalLoadEnabled) return null;
            return info.NoOfDays > 0 ? DateTime.Now.AddDays(-info.NoOfDays) : info.MigrationStartDate;
        }

        /// <summary>Slack members are matched to tenant users by email; one with no match is reported as a warning.</summary>
        private async Task AddMembers(GraphBaseClient client, string teamId, List<string> memberIds, Dictionary<string, SlackUser> slackUsers, List<SKTeamsUser> tenantUsers, SlackMigrationInfo info)
        {
            var current = new HashSet<string>((await client.GetCollectionAsync($"teams/{teamId}/members")).Select(m => (string)m["userId"]));
            foreach (string memberId in memberIds)
            {
                slackUsers.TryGetValue(memberId, out var slackUser);
                var user = Match(slackUser, tenantUsers);
                if (user == null)
                {
                    Report(slackUser?.Name ?? memberId, null, SharePointSiteObject.Team, MigrateAction.Skip, ItemMigrationStatus.Warning, "No tenant user has this member's email");
                    continue;
                }
                if (!current.Add(user.Id)) continue;
                await client.PostAsync($"teams/{teamId}/members", new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                    ["roles"] = new JArray(),
                    ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{user.Id}')"
                });
            }
        }

        public static SKTeamsUser Match(SlackUser slackUser, List<SKTeamsUser> tenantUsers)
        {
            if (string.IsNullOrEmpty(slackUser?.Email)) return null;
            return tenantUsers.FirstOrDefault(u => string.Equals(u.Mail, slackUser.Email, StringComparison.OrdinalIgnoreCase)
                                                || string.Equals(u.UserPrincipalName, slackUser.Email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Top-level messages become posts and thread messages replies to their post. The text is
        /// HTML-encoded; with CanShowMigratedFromMsg a line says who wrote it in Slack and when.
        /// </summary>
        protected async Task ImportConversation(GraphBaseClient client, string messagesPath, string destUrl, List<SlackMessage> messages,
            Dictionary<string, SlackUser> slackUsers, List<SKTeamsUser> tenantUsers, SlackMigrationInfo info)
        {
            var posted = new Dictionary<string, string>();
            foreach (var message in messages)
            {
                slackUsers.TryGetValue(message.User ?? string.Empty, out var author);
                var user = Match(author, tenantUsers);
                string authorName = author?.RealName ?? author?.Name ?? message.User;
                string html = WebUtility.HtmlEncode(message.Text ?? string.Empty);
                if (info.CanShowMigratedFromMsg)
                    html += $"<br/><i>Migrated from Slack: posted by {WebUtility.HtmlEncode(authorName)} on {message.CreatedOn:yyyy-MM-dd HH:mm} UTC</i>";
                bool isReply = message.ThreadTs != null && message.ThreadTs != message.Ts;
                string title = (isReply ? "Reply " : "Post ") + message.Ts;
                if (isReply && !posted.ContainsKey(message.ThreadTs))
                {
                    Report(title, destUrl, SharePointSiteObject.TeamsChatsContents, MigrateAction.Skip, ItemMigrationStatus.Warning, "Its post was not migrated");
                    continue;
                }
                try
                {
                    string id = await ImportMessage(client, messagesPath, isReply ? posted[message.ThreadTs] : null, html, message.CreatedOn, user?.Id, authorName);
                    if (!isReply) posted[message.Ts] = id;
                    Report(title, destUrl, SharePointSiteObject.TeamsChatsContents, MigrateAction.Create, ItemMigrationStatus.Success, "Message migrated");
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(title, SharePointSiteObject.TeamsChatsContents, ex);
                }
            }
        }
    }
}

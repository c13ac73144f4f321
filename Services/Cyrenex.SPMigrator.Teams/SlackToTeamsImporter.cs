using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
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
    /// Brings Slack channels into teams: each configured channel becomes a channel (found by name
    /// or created), its Slack members join the team as the tenant users they map to (invited when
    /// the tenant lacks them and the job allows it), its conversations become posts and replies
    /// with their author and time and/or an HTML page in the channel's folder, and its files go
    /// into that folder.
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
                        await AddMembers(client, teamId, slack.GetMembers(channel.id), slackUsers, tenantUsers, info.CanAddNonExistingMembers || channel.CanAddNonExistingMembers);
                        bool asPosts = channel.CanMigrateConversations && (channel.ConversationsMigrateAs == ConversationsMigrateAs.Post || channel.ConversationsMigrateAs == ConversationsMigrateAs.Both || channel.ConversationsMigrateAs == ConversationsMigrateAs.Enable);
                        bool asPage = channel.CanMigrateConversations && (channel.ConversationsMigrateAs == ConversationsMigrateAs.Html || channel.ConversationsMigrateAs == ConversationsMigrateAs.Both);
                        if (!asPosts && !asPage && !channel.CanMigrateFiles)
                            continue;
                        var messages = asPosts || asPage ? slack.GetMessages(channel.id, Oldest(info)) : new List<SlackMessage>();
                        if (asPosts)
                            await ImportConversation(client, $"teams/{teamId}/channels/{target.Channel.Id}/messages", target.Channel.Url, messages, slackUsers, tenantUsers, info);
                        if (!asPage && !channel.CanMigrateFiles)
                            continue;
                        // The channel's folder of the team site takes the conversation page and the files.
                        string siteUrl = (string)(await client.GetAsync($"groups/{teamId}/sites/root"))["webUrl"];
                        string folderUrl = (string)(await client.GetAsync($"teams/{teamId}/channels/{target.Channel.Id}/filesFolder"))["webUrl"];
                        var site = SiteConnection(info.MicrosoftConnection, siteUrl);
                        if (asPage)
                            SaveConversationPage(site, siteUrl, folderUrl, name, messages.Select(m =>
                            {
                                slackUsers.TryGetValue(m.User ?? string.Empty, out var author);
                                return (author?.RealName ?? author?.Name ?? m.User, m.CreatedOn, WebUtility.HtmlEncode(m.Text ?? string.Empty), m.ThreadTs != null && m.ThreadTs != m.Ts);
                            }));
                        if (channel.CanMigrateFiles)
                            CopyFiles(slack, slack.GetFiles(channel.id), site, siteUrl, folderUrl);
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

        /// <summary>
        /// Slack members join the team as the tenant user they map to (the run's mappings, else the
        /// same email); one with no tenant user is invited when canInvite is set, else reported.
        /// </summary>
        private Task AddMembers(GraphBaseClient client, string teamId, List<string> memberIds, Dictionary<string, SlackUser> slackUsers, List<SKTeamsUser> tenantUsers, bool canInvite)
        {
            return AddTeamMembers(client, teamId, memberIds.Select(id =>
            {
                slackUsers.TryGetValue(id, out var slackUser);
                return (id, slackUser?.RealName ?? slackUser?.Name ?? id, slackUser?.Email, false);
            }), tenantUsers, canInvite);
        }

        /// <summary>The tenant user a Slack user maps to: the run's mapping for the user, else the tenant user of the same email.</summary>
        protected SKTeamsUser Match(SlackUser slackUser, List<SKTeamsUser> tenantUsers)
        {
            if (slackUser == null) return null;
            return MapUser(tenantUsers, slackUser.Id, slackUser.Email);
        }

        /// <summary>Downloads each Slack file with the Slack token into the folder of the team site, one report row a file.</summary>
        protected void CopyFiles(SlackClient slack, List<SlackFileInfo> files, Connection site, string siteUrl, string folderUrl)
        {
            var (list, folder) = EnsureFolder(site, siteUrl, folderUrl);
            foreach (var file in files)
            {
                OMigrationConfigPackage?.CancellationToken.ThrowIfCancellationRequested();
                string fileName = string.IsNullOrEmpty(file.Name) ? file.Title ?? file.Id : file.Name;
                try
                {
                    list.SaveFile(folder + "/" + fileName, slack.DownloadFile(file), "Migrated from Slack");
                    OMigrationConfigPackage?.SetItemSize(file.Size);
                    Report(fileName, list.Web.Server.BaseUrl + folder + "/" + fileName, SharePointSiteObject.File, MigrateAction.Create, ItemMigrationStatus.Success, "File migrated", file.UrlPrivate);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(fileName, SharePointSiteObject.File, ex);
                }
            }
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

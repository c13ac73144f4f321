using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// Copies teams, or channels of one team, into another tenant or team: the destination team and
    /// channels are found by name or created, then each channel's posts and their replies are
    /// imported with their original author and time.
    /// </summary>
    public class TeamsToTeamsImporter : TeamsMigratorBase, ITeamsToTeamsImporter
    {
        public TeamsToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>Only teams and channels marked CanMigrate are copied; a failing team is reported and the next one goes on.</summary>
        public async Task StartTeamsToTeamsMigration(List<TeamConfiguredResource> teams, MicrosoftConnection source, MicrosoftConnection destination)
        {
            using (var sourceClient = NewClient(source))
            using (var destClient = NewClient(destination))
            {
                foreach (var team in teams.Where(t => t.CanMigrate))
                {
                    string destName = string.IsNullOrEmpty(team.DestinationName) ? team.TeamName : team.DestinationName;
                    try
                    {
                        var (destTeamId, _) = await EnsureTeam(destClient, destName, team.Description, team.KindOfTeam, team.TeamGroupAliasName);
                        await MigrateChannels(sourceClient, destClient, team.Channels ?? new List<ChannelConfiguredResource>(), team.Id, destTeamId);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        ReportError(destName, SharePointSiteObject.Team, ex);
                    }
                }
            }
        }

        /// <summary>Channels of the source team into the destination team, both reached through the run's connections.</summary>
        public async Task StartChannelsMigration(List<ChannelConfiguredResource> channels, string sourceTeamId, string sourceSiteUrl, string destTeamId, string destSiteUrl)
        {
            var source = OMigrationConfigPackage.SourceConnection.MicrosoftConnections.First();
            var destination = OMigrationConfigPackage.DestinationConnection.MicrosoftConnections.First();
            using (var sourceClient = NewClient(source))
            using (var destClient = NewClient(destination))
                await MigrateChannels(sourceClient, destClient, channels, sourceTeamId, destTeamId);
        }

        private async Task MigrateChannels(GraphBaseClient sourceClient, GraphBaseClient destClient, List<ChannelConfiguredResource> channels, string sourceTeamId, string destTeamId)
        {
            foreach (var channel in channels.Where(c => c.CanMigrate))
            {
                string destName = string.IsNullOrEmpty(channel.DestinationName) ? channel.ChannelName : channel.DestinationName;
                try
                {
                    var info = await EnsureChannel(destClient, destTeamId, destName, channel.Description, channel.KindOfChannel);
                    if (channel.CanMigrateConversations && channel.ConversationsMigrateAs != ConversationsMigrateAs.None && channel.ConversationsMigrateAs != ConversationsMigrateAs.Disable)
                        await CopyMessages(sourceClient, destClient, $"teams/{sourceTeamId}/channels/{channel.id}/messages", $"teams/{destTeamId}/channels/{info.Channel.Id}/messages", info.Channel.Url, channel);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(destName, SharePointSiteObject.CHANNEL, ex);
                }
            }
        }

        /// <summary>
        /// Posts oldest first, each followed by its replies; a message that fails is reported and skipped.
        /// With incremental load (as the Slack import), only posts after MigrationStartDate, or of the last NoOfDays days when that is above 0.
        /// </summary>
        private async Task CopyMessages(GraphBaseClient sourceClient, GraphBaseClient destClient, string sourcePath, string destPath, string destUrl, ChannelConfiguredResource channel)
        {
            DateTime oldest = !channel.IsIncrementalLoadEnabled ? DateTime.MinValue
                : (channel.NoOfDays > 0 ? DateTime.Now.AddDays(-channel.NoOfDays) : channel.MigrationStartDate).ToUniversalTime();
            var posts = (await sourceClient.GetCollectionAsync(sourcePath)).Where(m => ((DateTime)m["createdDateTime"]).ToUniversalTime() >= oldest)
                .OrderBy(m => (DateTime)m["createdDateTime"]).ToList();
            foreach (var post in posts)
            {
                string newId = await CopyOne(destClient, destPath, null, post, destUrl, channel.CanShowMigratedFromMsg);
                if (newId == null) continue;
                var replies = (await sourceClient.GetCollectionAsync($"{sourcePath}/{post["id"]}/replies")).OrderBy(m => (DateTime)m["createdDateTime"]);
                foreach (var reply in replies)
                    await CopyOne(destClient, destPath, newId, reply, destUrl, channel.CanShowMigratedFromMsg);
            }
        }

        /// <summary>With showMigratedFrom a line says who wrote the message in the source team and when (as the Slack import does).</summary>
        private async Task<string> CopyOne(GraphBaseClient destClient, string destPath, string replyToId, JObject message, string destUrl, bool showMigratedFrom)
        {
            string title = "Message " + message["id"];
            try
            {
                string author = (string)message["from"]?["user"]?["displayName"];
                DateTime created = (DateTime)message["createdDateTime"];
                string html = (string)message["body"]?["content"];
                if (showMigratedFrom)
                    html += $"<br/><i>Migrated from Teams: posted by {WebUtility.HtmlEncode(author)} on {created.ToUniversalTime():yyyy-MM-dd HH:mm} UTC</i>";
                string id = await ImportMessage(destClient, destPath, replyToId, html, created, (string)message["from"]?["user"]?["id"], author);
                Report(title, destUrl, SharePointSiteObject.TeamsChatsContents, MigrateAction.Create, ItemMigrationStatus.Success, replyToId == null ? "Post migrated" : "Reply migrated");
                return id;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                ReportError(title, SharePointSiteObject.TeamsChatsContents, ex);
                return null;
            }
        }
    }
}

/*
 * Copies Microsoft Teams content between tenants or teams through Graph.
 * StartTeamsToTeamsMigration walks the configured teams: it finds or creates each destination
 * team, adds the source members, pushes team options down to the channels, then calls
 * MigrateChannels. StartChannelsMigration calls MigrateChannels directly with the run's own
 * connections. For each channel, MigrateChannels finds or creates the destination channel and
 * then, as the options say, imports posts (CopyMessages, which calls CopyOne for each message),
 * writes an HTML page (ReadConversation, then SaveConversationPage) and copies files over
 * SharePoint (CopyChannelFiles). Errors are caught at the team, channel, message and file level
 * and become report rows, while cancellation is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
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
    /// channels are found by name or created, a team gets the source team's members (as the users
    /// they map to), then each channel's posts and their replies are imported with their original
    /// time, by the user their author maps to, and/or saved as an HTML page, and its files copied, as
    /// the channel's options say.
    /// </summary>
    public class TeamsToTeamsImporter : TeamsMigratorBase, ITeamsToTeamsImporter
    {
        public TeamsToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>Only teams and channels marked CanMigrate are copied; a failing team is reported and the next one goes on.</summary>
        public async Task StartTeamsToTeamsMigration(List<TeamConfiguredResource> teams, MicrosoftConnection source, MicrosoftConnection destination)
        {
            // Both Graph clients are disposed when the loop ends, also when a cancellation is
            // rethrown from inside it.
            using (var sourceClient = NewClient(source))
            using (var destClient = NewClient(destination))
            {
                foreach (var team in teams.Where(t => t.CanMigrate))
                {
                    // An empty destination name falls back to the source team's name, and destName
                    // also titles the error row if this team fails.
                    string destName = string.IsNullOrEmpty(team.DestinationName) ? team.TeamName : team.DestinationName;
                    try
                    {
                        // The IsNew flag is dropped, so a team found by name or alias is reused
                        // and gets the members and channels merged into it.
                        var (destTeamId, _) = await EnsureTeam(destClient, destName, team.Description, team.KindOfTeam, team.TeamGroupAliasName);
                        // The source team's members and owners join it as the users they map to in the destination tenant.
                        var members = (await sourceClient.GetCollectionAsync($"teams/{team.Id}/members"))
                            .Select(m => ((string)m["userId"], (string)m["displayName"], (string)m["email"], (m["roles"] as JArray)?.Any(r => (string)r == "owner") == true));
                        // Destination users are loaded once for each team; AddTeamMembers appends
                        // invited guests to this list, so later members of the same team can match
                        // them.
                        var destUsers = (await destClient.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
                        // Invitations are allowed only when some configured channel sets
                        // CanAddNonExistingMembers; with no channel step (Channels null) this is
                        // false, so unmapped members only get a warning row.
                        await AddTeamMembers(destClient, destTeamId, members, destUsers, team.Channels?.Any(c => c.CanAddNonExistingMembers) == true);
                        // Without a channel step the team's channels go with every option on; the
                        // team's message options (migrated-from line, incremental load) reach each channel.
                        var channels = team.Channels ?? (await sourceClient.GetCollectionAsync($"teams/{team.Id}/channels")).Select(c => new ChannelConfiguredResource
                        {
                            id = (string)c["id"],
                            ChannelName = (string)c["displayName"],
                            Description = (string)c["description"],
                            KindOfChannel = ToChannel(c, team.Id).KindOfChannel,
                            CanMigrate = true,
                            CanMigrateFiles = true,
                            CanMigrateConversations = true,
                            ConversationsMigrateAs = ConversationsMigrateAs.Post
                        }).ToList();
                        // These are the caller's configured channel objects, so the team options
                        // below are written into them in place.
                        foreach (var channel in channels)
                        {
                            // The OR lets the team switch the migrated-from line on for every
                            // channel but never switches it off where a channel set it.
                            channel.CanShowMigratedFromMsg |= team.CanShowMigratedFromMsg;
                            // A channel that has its own incremental window keeps it; the team's
                            // start date and day count are copied only into channels without one.
                            if (team.IsIncrementalLoadEnabled && !channel.IsIncrementalLoadEnabled)
                            {
                                channel.IsIncrementalLoadEnabled = true;
                                channel.MigrationStartDate = team.MigrationStartDate;
                                channel.NoOfDays = team.NoOfDays;
                            }
                        }
                        // Channel failures are caught inside MigrateChannels, so the catch below
                        // sees only team-level failures such as creation or member and channel
                        // listing.
                        await MigrateChannels(sourceClient, destClient, channels, team.Id, destTeamId);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        // The error row is written and the loop goes on with the next team.
                        ReportError(destName, SharePointSiteObject.Team, ex);
                    }
                }
            }
        }

        /// <summary>Channels of the source team into the destination team, both reached through the run's connections.</summary>
        public async Task StartChannelsMigration(List<ChannelConfiguredResource> channels, string sourceTeamId, string sourceSiteUrl, string destTeamId, string destSiteUrl)
        {
            // Each side uses the first Microsoft account of the run's source or destination
            // connection.
            var source = OMigrationConfigPackage.SourceConnection.MicrosoftConnections.First();
            var destination = OMigrationConfigPackage.DestinationConnection.MicrosoftConnections.First();
            using (var sourceClient = NewClient(source))
            using (var destClient = NewClient(destination))
                await MigrateChannels(sourceClient, destClient, channels, sourceTeamId, destTeamId);
        }

        /// <summary>
        /// Shared by both entry points, and the user lists are read once for each call rather than
        /// once for each channel.
        /// </summary>
        private async Task MigrateChannels(GraphBaseClient sourceClient, GraphBaseClient destClient, List<ChannelConfiguredResource> channels, string sourceTeamId, string destTeamId)
        {
            // A post's author becomes the destination user they map to (MapUser), as a team's members do.
            var sourceUsers = (await sourceClient.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
            var destUsers = (await destClient.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser).ToList();
            foreach (var channel in channels.Where(c => c.CanMigrate))
            {
                // destName names the destination channel, the conversation page file and any error
                // row.
                string destName = string.IsNullOrEmpty(channel.DestinationName) ? channel.ChannelName : channel.DestinationName;
                try
                {
                    // A destination channel with the same name is reused, so imported posts are
                    // added to whatever it already holds.
                    var info = await EnsureChannel(destClient, destTeamId, destName, channel.Description, channel.KindOfChannel);
                    // The same source path feeds both the post import and the page reader.
                    string sourcePath = $"teams/{sourceTeamId}/channels/{channel.id}/messages";
                    // Post and Enable import posts only, Html writes only the page, and Both does
                    // both; for example, Both makes asPosts and asPage both true.
                    bool asPosts = channel.CanMigrateConversations && (channel.ConversationsMigrateAs == ConversationsMigrateAs.Post || channel.ConversationsMigrateAs == ConversationsMigrateAs.Both || channel.ConversationsMigrateAs == ConversationsMigrateAs.Enable);
                    bool asPage = channel.CanMigrateConversations && (channel.ConversationsMigrateAs == ConversationsMigrateAs.Html || channel.ConversationsMigrateAs == ConversationsMigrateAs.Both);
                    if (asPosts)
                        await CopyMessages(sourceClient, destClient, sourcePath, $"teams/{destTeamId}/channels/{info.Channel.Id}/messages", info.Channel.Url, channel, sourceUsers, destUsers);
                    // With neither a page nor files to write, the site and folder lookups below
                    // are skipped.
                    if (!asPage && !channel.CanMigrateFiles)
                        continue;
                    // A team's id is also its Microsoft 365 group id, so the group's root site is
                    // the team site.
                    string destSite = (string)(await destClient.GetAsync($"groups/{destTeamId}/sites/root"))["webUrl"];
                    // The channel folder's absolute web URL is passed on; EnsureFolder resolves it
                    // to a path within the site's library.
                    string destFolder = (string)(await destClient.GetAsync($"teams/{destTeamId}/channels/{info.Channel.Id}/filesFolder"))["webUrl"];
                    var destConnection = SiteConnection(destClient.MicrosoftConnection, destSite);
                    // The page reads the source channel again, independently of the post import
                    // above, so it does not depend on whether that import succeeded.
                    if (asPage)
                        SaveConversationPage(destConnection, destSite, destFolder, destName, await ReadConversation(sourceClient, sourcePath, channel));
                    if (channel.CanMigrateFiles)
                    {
                        string sourceSite = (string)(await sourceClient.GetAsync($"groups/{sourceTeamId}/sites/root"))["webUrl"];
                        string sourceFolder = (string)(await sourceClient.GetAsync($"teams/{sourceTeamId}/channels/{channel.id}/filesFolder"))["webUrl"];
                        // CanMergeNestedFolder is passed as the flatten flag.
                        CopyChannelFiles(SiteConnection(sourceClient.MicrosoftConnection, sourceSite), sourceSite, sourceFolder, destConnection, destSite, destFolder, channel.CanMergeNestedFolder);
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(destName, SharePointSiteObject.CHANNEL, ex);
                }
            }
        }

        /// <summary>The posts (oldest first, incremental load as CopyMessages) each followed by its replies, for the conversation page.</summary>
        private async Task<List<(string Author, DateTime Created, string Html, bool IsReply)>> ReadConversation(GraphBaseClient sourceClient, string sourcePath, ChannelConfiguredResource channel)
        {
            // Example: with NoOfDays 7 the cutoff is seven days before now, with NoOfDays 0 it is
            // MigrationStartDate, and without incremental load DateTime.MinValue lets every post
            // through.
            DateTime oldest = !channel.IsIncrementalLoadEnabled ? DateTime.MinValue
                : (channel.NoOfDays > 0 ? DateTime.Now.AddDays(-channel.NoOfDays) : channel.MigrationStartDate).ToUniversalTime();
            var rows = new List<(string, DateTime, string, bool)>();
            // Only top-level posts are tested against the cutoff, then ordered oldest first.
            foreach (var post in (await sourceClient.GetCollectionAsync(sourcePath)).Where(m => ((DateTime)m["createdDateTime"]).ToUniversalTime() >= oldest).OrderBy(m => (DateTime)m["createdDateTime"]))
            {
                rows.Add(((string)post["from"]?["user"]?["displayName"], (DateTime)post["createdDateTime"], (string)post["body"]?["content"], false));
                // Replies are fetched for each post and are not tested against the cutoff, so a
                // post inside the window brings all of its replies.
                foreach (var reply in (await sourceClient.GetCollectionAsync($"{sourcePath}/{post["id"]}/replies")).OrderBy(m => (DateTime)m["createdDateTime"]))
                    rows.Add(((string)reply["from"]?["user"]?["displayName"], (DateTime)reply["createdDateTime"], (string)reply["body"]?["content"], true));
            }
            return rows;
        }

        /// <summary>
        /// The files below the source channel's folder into the destination channel's folder, each
        /// sub-folder kept, or with flatten every file straight into the folder; one report row a file.
        /// </summary>
        private void CopyChannelFiles(Connection sourceConnection, string sourceSite, string sourceFolderUrl, Connection destConnection, string destSite, string destFolderUrl, bool flatten)
        {
            var sourceWeb = SharePointRequest.Web(sourceConnection, sourceSite);
            string sourcePath = sourceWeb.ResolvePath(sourceFolderUrl);
            var sourceList = sourceWeb.GetListForUrl(sourcePath);
            // The destination folder is ensured before the source check, so it is created even
            // when the source folder is missing.
            var (destList, destPath) = EnsureFolder(destConnection, destSite, destFolderUrl);
            if (sourceList == null || !sourceList.FolderExists(sourcePath))
                return;
            // Matching on the prefix plus "/" leaves out the folder itself and sibling folders
            // that share a name prefix. Sorting by slash count puts each folder before anything
            // inside it, so a folder at depth n is made before its files at depth n+1.
            var items = sourceList.Items.Where(i => i.ServerRelativeUrl != null && i.ServerRelativeUrl.StartsWith(sourcePath + "/", StringComparison.OrdinalIgnoreCase))
                .OrderBy(i => i.ServerRelativeUrl.Count(c => c == '/')).ToList();
            foreach (var item in items)
            {
                // Cancellation is checked outside the per-file try, so it stops the whole copy
                // instead of being reported as a file error.
                OMigrationConfigPackage?.CancellationToken.ThrowIfCancellationRequested();
                // Example: with sourcePath ".../General", an item at ".../General/Sub/a.docx" has
                // the relative path "Sub/a.docx".
                string relative = item.ServerRelativeUrl.Substring(sourcePath.Length + 1);
                if (item.IsFolder)
                {
                    // When flattening, no sub-folders are made, and files with the same name from
                    // different sub-folders share one target.
                    if (!flatten)
                        EnsureFolder(destConnection, destSite, destPath + "/" + relative);
                    continue;
                }
                string target = destPath + "/" + (flatten ? item.Name : relative);
                try
                {
                    // An item with no file content is saved as an empty file.
                    destList.SaveFile(target, item.File?.Content ?? new byte[0], "Migrated from Teams");
                    Report(item.Name, destList.Web.Server.BaseUrl + target, SharePointSiteObject.File, MigrateAction.Create, ItemMigrationStatus.Success, "File migrated", sourceList.Web.Server.BaseUrl + item.ServerRelativeUrl);
                }
                catch (Exception ex)
                {
                    // A failed file is reported and the next item is copied.
                    ReportError(item.Name, SharePointSiteObject.File, ex);
                }
            }
        }

        /// <summary>
        /// Posts oldest first, each followed by its replies; a message that fails is reported and skipped.
        /// With incremental load (as the Slack import), only posts after MigrationStartDate, or of the last NoOfDays days when that is above 0.
        /// </summary>
        private async Task CopyMessages(GraphBaseClient sourceClient, GraphBaseClient destClient, string sourcePath, string destPath, string destUrl, ChannelConfiguredResource channel,
            List<SKTeamsUser> sourceUsers, List<SKTeamsUser> destUsers)
        {
            // The same cutoff as ReadConversation, so the page and the imported posts cover the
            // same posts.
            DateTime oldest = !channel.IsIncrementalLoadEnabled ? DateTime.MinValue
                : (channel.NoOfDays > 0 ? DateTime.Now.AddDays(-channel.NoOfDays) : channel.MigrationStartDate).ToUniversalTime();
            var posts = (await sourceClient.GetCollectionAsync(sourcePath)).Where(m => ((DateTime)m["createdDateTime"]).ToUniversalTime() >= oldest)
                .OrderBy(m => (DateTime)m["createdDateTime"]).ToList();
            foreach (var post in posts)
            {
                // A post that fails returns null, and its replies are skipped because they have no
                // parent in the destination.
                string newId = await CopyOne(destClient, destPath, null, post, destUrl, channel.CanShowMigratedFromMsg, sourceUsers, destUsers);
                if (newId == null) continue;
                // Replies are read under the source post id but imported under newId, the
                // destination post.
                var replies = (await sourceClient.GetCollectionAsync($"{sourcePath}/{post["id"]}/replies")).OrderBy(m => (DateTime)m["createdDateTime"]);
                foreach (var reply in replies)
                    await CopyOne(destClient, destPath, newId, reply, destUrl, channel.CanShowMigratedFromMsg, sourceUsers, destUsers);
            }
        }

        /// <summary>With showMigratedFrom a line says who wrote the message in the source team and when (as the Slack import does).</summary>
        private async Task<string> CopyOne(GraphBaseClient destClient, string destPath, string replyToId, JObject message, string destUrl, bool showMigratedFrom,
            List<SKTeamsUser> sourceUsers, List<SKTeamsUser> destUsers)
        {
            // The title is built before the try, so both the success row and the error row name
            // the message.
            string title = "Message " + message["id"];
            try
            {
                string author = (string)message["from"]?["user"]?["displayName"];
                // A missing or unreadable createdDateTime throws here and is reported as a failed
                // message.
                DateTime created = (DateTime)message["createdDateTime"];
                string html = (string)message["body"]?["content"];
                // The line is added after the content with the author HTML-encoded; a null author
                // leaves the name empty.
                if (showMigratedFrom)
                    html += $"<br/><i>Migrated from Teams: posted by {WebUtility.HtmlEncode(author)} on {created.ToUniversalTime():yyyy-MM-dd HH:mm} UTC</i>";
                string fromId = (string)message["from"]?["user"]?["id"];
                // The message gives only the author's id and name, so the source user supplies the
                // mail and sign-in name that MapUser matches on.
                var sourceUser = sourceUsers.FirstOrDefault(u => u.Id == fromId);
                var user = MapUser(destUsers, fromId, sourceUser?.Mail, sourceUser?.UserPrincipalName);
                // An author with no mapped user is sent with a null id and the source display
                // name.
                string id = await ImportMessage(destClient, destPath, replyToId, html, created, user?.Id, user?.DisplayName ?? author);
                Report(title, destUrl, SharePointSiteObject.TeamsChatsContents, MigrateAction.Create, ItemMigrationStatus.Success, replyToId == null ? "Post migrated" : "Reply migrated");
                return id;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                // A null return tells CopyMessages to skip this post's replies; for a failed
                // reply, the return value is ignored.
                ReportError(title, SharePointSiteObject.TeamsChatsContents, ex);
                return null;
            }
        }
    }
}

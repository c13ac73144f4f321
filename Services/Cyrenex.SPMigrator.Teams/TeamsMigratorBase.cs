using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// What the Teams migrators share: finding or creating teams and channels through Graph,
    /// importing posts and replies with their original author and time, and reporting each object
    /// to the run's report.
    /// </summary>
    public abstract class TeamsMigratorBase : SKMigratorBase
    {
        protected TeamsMigratorBase(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        protected GraphBaseClient NewClient(MicrosoftConnection connection) => new GraphBaseClient(connection, OMigrationConfigPackage);

        public static SKChannel ToChannel(JObject channel, string teamId) => new SKChannel
        {
            Id = (string)channel["id"],
            DisplayName = (string)channel["displayName"],
            Description = (string)channel["description"],
            Url = (string)channel["webUrl"],
            TeamId = teamId,
            FolderName = (string)channel["displayName"],
            KindOfChannel = ((string)channel["membershipType"]) == "private" ? KindOfChannel.Private
                : ((string)channel["membershipType"]) == "shared" ? KindOfChannel.Shared : KindOfChannel.Public,
            KindOfTeam = ((string)channel["membershipType"]) == "private" || ((string)channel["membershipType"]) == "shared" ? KindOfTeam.SharePoint : KindOfTeam.Public
        };

        public static SKTenantGroup ToGroup(JObject group) => new SKTenantGroup
        {
            Id = (string)group["id"],
            DisplayName = (string)group["displayName"],
            Description = (string)group["description"],
            Visibility = (string)group["visibility"],
            MailNickName = (string)group["mailNickname"],
            Mail = (string)group["mail"],
            SiteUrl = (string)group["webUrl"]
        };

        /// <summary>
        /// The team named name, or a new one (its group first, then the team on it) with that name,
        /// description, privacy and alias; an empty alias becomes the name without spaces.
        /// </summary>
        protected async Task<(string Id, bool IsNew)> EnsureTeam(GraphBaseClient client, string name, string description, KindOfTeam kind, string alias)
        {
            var existing = (await client.GetCollectionAsync("teams")).FirstOrDefault(t => string.Equals((string)t["displayName"], name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return ((string)existing["id"], false);
            var group = await client.PostAsync("groups", new JObject
            {
                ["displayName"] = name,
                ["description"] = string.IsNullOrEmpty(description) ? name : description,
                ["mailNickname"] = string.IsNullOrEmpty(alias) ? new string(name.Where(char.IsLetterOrDigit).ToArray()) : alias,
                ["visibility"] = kind == KindOfTeam.Private ? "Private" : "Public",
                ["mailEnabled"] = true,
                ["securityEnabled"] = false,
                ["groupTypes"] = new JArray("Unified")
            });
            var team = await client.PutAsync($"groups/{group["id"]}/team", new JObject());
            Report(name, (string)team["webUrl"], SharePointSiteObject.Team, MigrateAction.Create, ItemMigrationStatus.Success, "Team created");
            return ((string)team["id"], true);
        }

        /// <summary>The team's channel named name, or a new one of that kind; General always exists.</summary>
        protected async Task<SKChannelMigrationInfo> EnsureChannel(GraphBaseClient client, string teamId, string name, string description, KindOfChannel kind)
        {
            var existing = (await client.GetCollectionAsync($"teams/{teamId}/channels")).FirstOrDefault(c => string.Equals((string)c["displayName"], name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                return new SKChannelMigrationInfo { TeamId = teamId, Channel = ToChannel(existing, teamId) };
            var body = new JObject
            {
                ["displayName"] = name,
                ["description"] = description,
                ["membershipType"] = kind == KindOfChannel.Private ? "private" : kind == KindOfChannel.Shared ? "shared" : "standard"
            };
            var channel = ToChannel(await client.PostAsync($"teams/{teamId}/channels", body), teamId);
            Report(name, channel.Url, SharePointSiteObject.CHANNEL, MigrateAction.Create, ItemMigrationStatus.Success, "Channel created");
            return new SKChannelMigrationInfo { TeamId = teamId, Channel = channel, IsNewChannel = true };
        }

        /// <summary>
        /// Imports one post (or, with replyToId, a reply) into a channel or chat, keeping its
        /// original time and author. Returns the new message's id.
        /// </summary>
        protected async Task<string> ImportMessage(GraphBaseClient client, string messagesPath, string replyToId, string html, DateTime created, string fromUserId, string fromName)
        {
            var message = new JObject
            {
                ["body"] = new JObject { ["contentType"] = "html", ["content"] = html },
                ["createdDateTime"] = created.ToUniversalTime().ToString("o")
            };
            if (!string.IsNullOrEmpty(fromUserId) || !string.IsNullOrEmpty(fromName))
                message["from"] = new JObject { ["user"] = new JObject { ["id"] = fromUserId, ["displayName"] = fromName } };
            string path = replyToId == null ? messagesPath : $"{messagesPath}/{replyToId}/replies";
            OMigrationConfigPackage?.CancellationToken.ThrowIfCancellationRequested();
            return (string)(await client.PostAsync(path, message))["id"];
        }

        /// <summary>A report row for one object of the run.</summary>
        protected void Report(string title, string destination, SharePointSiteObject type, MigrateAction action, ItemMigrationStatus status, string details, string source = null)
        {
            OMigrationConfigPackage?.NotifyItemTransferred(new TransferredItem
            {
                Title = title,
                SourcePath = source,
                DestinationPath = destination,
                SPObject = type,
                Type = type.ToString(),
                Action = action,
                Status = status,
                Details = details,
                Date = DateTime.Now
            });
        }

        protected void ReportError(string title, SharePointSiteObject type, Exception ex)
        {
            OMigrationConfigPackage?.Logger?.LogException(ex, title);
            Report(title, null, type, MigrateAction.Create, ItemMigrationStatus.Error, ex.Message);
        }
    }
}

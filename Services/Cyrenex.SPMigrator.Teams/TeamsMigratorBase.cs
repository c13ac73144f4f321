using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Newtonsoft.Json.Linq;
using SharePointHost;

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
        /// The team named name, or whose group has the alias (the configuration step's "merge with
        /// the existing team"), or a new one (its group first, then the team on it) with that name,
        /// description, privacy and alias; an empty alias becomes the name without spaces.
        /// </summary>
        protected async Task<(string Id, bool IsNew)> EnsureTeam(GraphBaseClient client, string name, string description, KindOfTeam kind, string alias)
        {
            var teams = await client.GetCollectionAsync("teams");
            var sameAlias = string.IsNullOrEmpty(alias) ? null : (await client.GetCollectionAsync("groups")).FirstOrDefault(g => string.Equals((string)g["mailNickname"], alias, StringComparison.OrdinalIgnoreCase));
            var existing = teams.FirstOrDefault(t => string.Equals((string)t["displayName"], name, StringComparison.OrdinalIgnoreCase))
                           ?? teams.FirstOrDefault(t => sameAlias != null && (string)t["id"] == (string)sameAlias["id"]);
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

        /// <summary>
        /// The tenant user a source user becomes: the destination of the run's PeopleOrGroupMappings
        /// row whose source is this user (by id, sign-in name or email), else the tenant user whose
        /// email or sign-in name is one of the user's names. Null when none matches.
        /// </summary>
        protected SKTeamsUser MapUser(List<SKTeamsUser> tenantUsers, string sourceId, params string[] sourceNames)
        {
            var names = sourceNames.Where(n => !string.IsNullOrEmpty(n)).ToList();
            bool IsSource(SKPeopleOrGroupInfo s) => s != null && (!string.IsNullOrEmpty(sourceId) && string.Equals(s.NameOrId, sourceId, StringComparison.OrdinalIgnoreCase)
                || names.Any(n => string.Equals(s.LoginName, n, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Email, n, StringComparison.OrdinalIgnoreCase)));
            var mapped = OMigrationConfigPackage?.PeopleOrGroupMappings?.FirstOrDefault(m => m?.DestUserOrGroup != null && IsSource(m.SourceUserOrGroup))?.DestUserOrGroup;
            if (mapped != null)
                names = new List<string> { mapped.LoginName, mapped.Email }.Where(n => !string.IsNullOrEmpty(n)).ToList();
            return tenantUsers.FirstOrDefault(u => names.Any(n => string.Equals(u.Mail, n, StringComparison.OrdinalIgnoreCase) || string.Equals(u.UserPrincipalName, n, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Invites an address the tenant lacks (POST /invitations) and returns the guest user made
        /// for it, with a report row.
        /// </summary>
        protected async Task<SKTeamsUser> InviteUser(GraphBaseClient client, string email, string displayName)
        {
            var invitation = await client.PostAsync("invitations", new JObject
            {
                ["invitedUserEmailAddress"] = email,
                ["invitedUserDisplayName"] = displayName,
                ["inviteRedirectUrl"] = "https://teams.microsoft.com",
                ["sendInvitationMessage"] = true
            });
            Report(displayName ?? email, email, SharePointSiteObject.User, MigrateAction.Create, ItemMigrationStatus.Success, "Invited as a guest of the tenant");
            return new SKTeamsUser { Id = (string)invitation["invitedUser"]?["id"], DisplayName = displayName, Mail = email };
        }

        /// <summary>
        /// Adds each source member to the team as the tenant user it maps to (MapUser), as owner
        /// or member, unless already there. A member with no tenant user is invited when
        /// canInvite is set and an email is known, else reported as a warning.
        /// </summary>
        protected async Task AddTeamMembers(GraphBaseClient client, string teamId, IEnumerable<(string Id, string Name, string Email, bool IsOwner)> members, List<SKTeamsUser> tenantUsers, bool canInvite)
        {
            var current = new HashSet<string>((await client.GetCollectionAsync($"teams/{teamId}/members")).Select(m => (string)m["userId"]));
            foreach (var member in members)
            {
                var user = MapUser(tenantUsers, member.Id, member.Email, member.Name);
                if (user == null && canInvite && !string.IsNullOrEmpty(member.Email))
                {
                    user = await InviteUser(client, member.Email, member.Name);
                    tenantUsers.Add(user);
                }
                if (user == null)
                {
                    Report(member.Name ?? member.Id, null, SharePointSiteObject.Team, MigrateAction.Skip, ItemMigrationStatus.Warning, "No tenant user has this member's email");
                    continue;
                }
                if (!current.Add(user.Id)) continue;
                await client.PostAsync($"teams/{teamId}/members", new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                    ["roles"] = member.IsOwner ? new JArray("owner") : new JArray(),
                    ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{user.Id}')"
                });
                Report(user.DisplayName ?? member.Name, null, SharePointSiteObject.User, MigrateAction.Create, ItemMigrationStatus.Success, member.IsOwner ? "Added as an owner of the team" : "Added as a member of the team");
            }
        }

        /// <summary>The library holding folderUrl in the site, with each missing folder of folderUrl below its root made; returns the folder's path.</summary>
        internal static (SPList List, string Path) EnsureFolder(Connection connection, string siteUrl, string folderUrl)
        {
            var web = SharePointRequest.Web(connection, siteUrl);
            string path = web.ResolvePath(folderUrl);
            var list = web.GetListForUrl(path) ?? throw new InvalidOperationException($"No library holds '{path}' at {web.Url}.");
            string current = list.RootFolderUrl;
            foreach (string name in path.Substring(current.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = current + "/" + name;
                if (!list.FolderExists(next))
                    list.AddFolder(current, name);
                current = next;
            }
            return (list, current);
        }

        /// <summary>A SharePoint connection to a team's site made from its Microsoft 365 account.</summary>
        protected static Connection SiteConnection(MicrosoftConnection connection, string siteUrl) =>
            new Connection { SiteUrl = siteUrl, RootSiteUrl = siteUrl, MicrosoftConnections = new List<MicrosoftConnection> { connection } };

        /// <summary>
        /// Saves a channel's conversation as an HTML page ("{channel}.html") in its folder of the
        /// team site: each post with its author and time, its replies below it.
        /// </summary>
        protected void SaveConversationPage(Connection siteConnection, string siteUrl, string folderUrl, string channelName, IEnumerable<(string Author, DateTime Created, string Html, bool IsReply)> messages)
        {
            var page = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(channelName) + "</title></head><body><h1>" + WebUtility.HtmlEncode(channelName) + "</h1>");
            foreach (var m in messages)
                page.Append(m.IsReply ? "<div style=\"margin-left:2em\">" : "<div>")
                    .Append("<p><b>").Append(WebUtility.HtmlEncode(m.Author)).Append("</b> ").Append(m.Created.ToUniversalTime().ToString("yyyy-MM-dd HH:mm")).Append(" UTC</p>")
                    .Append(m.Html).Append("</div>");
            page.Append("</body></html>");
            var (list, folder) = EnsureFolder(siteConnection, siteUrl, folderUrl);
            string url = folder + "/" + channelName + ".html";
            list.SaveFile(url, Encoding.UTF8.GetBytes(page.ToString()), "Conversation page");
            Report(channelName + ".html", list.Web.Server.BaseUrl + url, SharePointSiteObject.File, MigrateAction.Create, ItemMigrationStatus.Success, "Conversations saved as an HTML page");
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

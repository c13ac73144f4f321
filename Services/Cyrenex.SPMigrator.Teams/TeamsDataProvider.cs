/*
 * Reads a tenant's groups, teams, channels and users through Graph and makes owner changes to
 * teams. Each public method opens its own client from the given connection and disposes it before
 * returning. Collections are fetched whole and then filtered in memory. Owners are added by
 * posting an aadUserConversationMember with the "owner" role, bound to the user's address under
 * GraphSettings.BaseUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>Reads a tenant's groups, teams, channels and users through Graph.</summary>
    public class TeamsDataProvider : TeamsMigratorBase, ITeamsDataProvider
    {
        public TeamsDataProvider(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>The tenant's groups; with onlyTeams, only those that have a team (marked IsTeam).</summary>
        public async Task<List<SKTenantGroup>> GetGroups(MicrosoftConnection connection, bool onlyTeams = true)
        {
            using (var client = NewClient(connection))
            {
                // Holds the ids of groups that have a team; a group is marked IsTeam when its Id
                // is in this set. For example, groups A and B with teams [B] give only B when
                // onlyTeams is set.
                var teamIds = new HashSet<string>((await client.GetCollectionAsync("teams")).Select(t => (string)t["id"]));
                var groups = (await client.GetCollectionAsync("groups")).Select(ToGroup).ToList();
                groups.ForEach(g => g.IsTeam = teamIds.Contains(g.Id));
                // With onlyTeams false, every group is returned and carries its IsTeam flag.
                return onlyTeams ? groups.Where(g => g.IsTeam).ToList() : groups;
            }
        }

        public async Task<(string Id, bool IsNew)> CreateTeam(MicrosoftConnection connection, string name, string description, KindOfTeam kind)
        {
            // Delegates to EnsureTeam with no alias and returns its id and IsNew pair unchanged.
            using (var client = NewClient(connection))
                return await EnsureTeam(client, name, description, kind, null);
        }

        public async Task<List<SKChannel>> GetChannels(MicrosoftConnection connection, string teamId, bool isDefaultWeb = false)
        {
            using (var client = NewClient(connection))
            {
                var channels = (await client.GetCollectionAsync($"teams/{teamId}/channels")).Select(c => ToChannel(c, teamId)).ToList();
                // This makes one extra request per channel, in sequence, and replaces each Url
                // with the channel's files-folder address.
                if (isDefaultWeb)
                    foreach (var channel in channels)
                        channel.Url = (string)(await client.GetAsync($"teams/{teamId}/channels/{channel.Id}/filesFolder"))["webUrl"];
                return channels;
            }
        }

        /// <summary>One channel; with isDefaultWeb its Url is its files folder's address in the team site.</summary>
        public async Task<SKChannel> GetChannelById(MicrosoftConnection connection, string teamId, string channelId, bool isDefaultWeb = false)
        {
            using (var client = NewClient(connection))
            {
                var channel = ToChannel(await client.GetAsync($"teams/{teamId}/channels/{channelId}"), teamId);
                if (isDefaultWeb)
                    channel.Url = (string)(await client.GetAsync($"teams/{teamId}/channels/{channelId}/filesFolder"))["webUrl"];
                return channel;
            }
        }

        /// <summary>Users whose name, sign-in name or mail contains searchText (any case); all of them for an empty text.</summary>
        public async Task<List<SKPeopleOrGroupInfo>> SearchUsers(MicrosoftConnection connection, string searchText)
        {
            using (var client = NewClient(connection))
            {
                // Every tenant user is fetched and the search runs client-side.
                var users = (await client.GetCollectionAsync("users")).Select(GraphBaseClient.ToUser);
                // Whitespace-only text counts as empty. Otherwise a case-insensitive substring on
                // any of the three fields matches, for example "ann" matches the display name
                // "Joanna Ross".
                if (!string.IsNullOrWhiteSpace(searchText))
                    users = users.Where(u => new[] { u.DisplayName, u.UserPrincipalName, u.Mail }
                        .Any(v => v != null && v.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
                // LoginName carries the sign-in name, and Email carries the mail, which may be
                // null.
                return users.Select(u => new SKPeopleOrGroupInfo { Name = u.DisplayName, LoginName = u.UserPrincipalName, Email = u.Mail, Type = "User", SPSiteObject = SharePointSiteObject.User }).ToList();
            }
        }

        /// <summary>Makes userId an owner of the team, unless it is one already.</summary>
        public async Task AddOwnerIfNotExists(MicrosoftConnection connection, string teamId, string userId)
        {
            using (var client = NewClient(connection))
            {
                var members = await client.GetCollectionAsync($"teams/{teamId}/members");
                // Only a member with the same userId and the owner role counts. A plain member is
                // posted again with the owner role.
                if (members.Any(m => (string)m["userId"] == userId && m["roles"].Any(r => (string)r == "owner")))
                    return;
                await client.PostAsync($"teams/{teamId}/members", new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                    ["roles"] = new JArray("owner"),
                    ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{userId}')"
                });
            }
        }

        /// <summary>The address of the team's SharePoint site.</summary>
        public async Task<string> GetSiteUrl(MicrosoftConnection connection, string teamId)
        {
            // The team id is used as the group id to reach the team's root site.
            using (var client = NewClient(connection))
                return (string)(await client.GetAsync($"groups/{teamId}/sites/root"))["webUrl"];
        }

        public async Task<SKTeamsUser> GetCurrentUser(MicrosoftConnection connection)
        {
            using (var client = NewClient(connection))
                return await client.GetCurrentUser();
        }

        /// <summary>
        /// Makes the signed-in user an owner of each team it doesn't own yet, so the team can be read, and
        /// tells for each team id whether the user owned it already or was added for the migration
        /// (temporary owner). A team the user could not be added to has neither flag.
        /// </summary>
        public async Task<Dictionary<string, CurrentUserAddingInfo>> AddCurrentUserToSelectedTeams(MicrosoftConnection connection, List<string> teamIds)
        {
            var result = new Dictionary<string, CurrentUserAddingInfo>();
            using (var client = NewClient(connection))
            {
                // The signed-in user is read once and checked against every team.
                var user = await client.GetCurrentUser();
                foreach (var teamId in teamIds)
                {
                    var info = new CurrentUserAddingInfo();
                    try
                    {
                        var members = await client.GetCollectionAsync($"teams/{teamId}/members");
                        // Uses the same owner test as AddOwnerIfNotExists.
                        info.IsTeamOwner = members.Any(m => (string)m["userId"] == user.Id && m["roles"].Any(r => (string)r == "owner"));
                        if (!info.IsTeamOwner)
                        {
                            await client.PostAsync($"teams/{teamId}/members", new JObject
                            {
                                ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                                ["roles"] = new JArray("owner"),
                                ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{user.Id}')"
                            });
                            // Set only after the post returns, so a failed post leaves the flag
                            // false.
                            info.IsTemporaryOwner = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception for one team is logged under its id and the loop
                        // continues; that team's entry keeps both flags false.
                        OMigrationConfigPackage?.Logger?.LogException(ex, teamId);
                    }
                    // A team id listed twice keeps the entry from its later pass.
                    result[teamId] = info;
                }
            }
            return result;
        }
    }
}

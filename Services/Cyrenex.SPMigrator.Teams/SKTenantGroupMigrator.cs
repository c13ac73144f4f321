/*
 * Adds the selected users to a team through Graph and returns those that have no tenant account.
 * All tenant users and the team's current members are read once. Each selected user is then
 * matched by mail or sign-in name and skipped if already a member. Otherwise the user is posted as
 * a member, with the owner role when IsOwner is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>Adds the users chosen for a team to it through Graph.</summary>
    public class SKTenantGroupMigrator : TeamsMigratorBase, ISKTenantGroupMigrator
    {
        public SKTenantGroupMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task<List<TeamUserItem>> MigrateUsers(MicrosoftConnection connection, string teamId, List<TeamUserItem> users)
        {
            var unknown = new List<TeamUserItem>();
            // Unselected users are ignored, and a null list counts as empty.
            var selected = (users ?? new List<TeamUserItem>()).Where(u => u.IsSelected).ToList();
            // With nothing selected, no Graph client is opened.
            if (selected.Count == 0)
                return unknown;
            using (var client = NewClient(connection))
            {
                var tenantUsers = await client.GetCollectionAsync("users");
                // Both collections are read before the loop, so members added inside the loop do
                // not appear in this list.
                var members = await client.GetCollectionAsync($"teams/{teamId}/members");
                foreach (var user in selected)
                {
                    var tenantUser = tenantUsers.FirstOrDefault(t => Matches(t, user));
                    if (tenantUser == null)
                    {
                        // Unmatched users are only collected for the caller; no report row is
                        // written.
                        unknown.Add(user);
                        continue;
                    }
                    string userId = (string)tenantUser["id"];
                    // An existing member is left unchanged, even when IsOwner asks for the owner
                    // role.
                    if (members.Any(m => (string)m["userId"] == userId))
                        continue;
                    // An empty roles array adds a plain member.
                    await client.PostAsync($"teams/{teamId}/members", new JObject
                    {
                        ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                        ["roles"] = user.IsOwner ? new JArray("owner") : new JArray(),
                        ["user@odata.bind"] = $"{GraphSettings.BaseUrl.TrimEnd('/')}/users('{userId}')"
                    });
                }
            }
            return unknown;
        }

        /// <summary>A tenant user is the site user with the same mail, or whose sign-in name ends the site login ("i:0#.f|membership|a@b.com").</summary>
        private static bool Matches(JObject tenantUser, TeamUserItem user)
        {
            string mail = (string)tenantUser["mail"];
            string upn = (string)tenantUser["userPrincipalName"];
            // The email is compared case-insensitively with both the tenant user's mail and its
            // sign-in name.
            if (!string.IsNullOrEmpty(user.Email) && (string.Equals(mail, user.Email, StringComparison.OrdinalIgnoreCase) || string.Equals(upn, user.Email, StringComparison.OrdinalIgnoreCase)))
                return true;
            // Only the text after the last "|" is kept, so a login without a bar is compared
            // whole.
            string login = user.LoginName?.Split('|').Last();
            return !string.IsNullOrEmpty(login) && string.Equals(upn, login, StringComparison.OrdinalIgnoreCase);
        }
    }
}

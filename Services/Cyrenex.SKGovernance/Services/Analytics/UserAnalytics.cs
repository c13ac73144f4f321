using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the user, group and permission reports from the local governance store.</summary>
    public class UserAnalytics : IUserAnalytics
    {
        private readonly ISqliteManager _store;

        public UserAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        public Task<List<UserStatistics>> GetUserStatistics(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            return Users(resources, filter, u => true);
        }

        public Task<List<UserStatistics>> GetExternalUsers(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            return Users(resources, filter, u => u.IsExternal);
        }

        public async Task<List<GroupStatistics>> GetGroupStatistics(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            var rows = new List<GroupStatistics>();
            foreach (var data in await CollectedData.Of(_store, resources))
                rows.AddRange(data.Groups.Select(g =>
                {
                    g.SiteCollectionUrl = data.Site.Url;
                    g.Name = g.Name ?? g.Title;
                    g.PrincipalType = PrincipalType.SharePointGroup;
                    return new GroupStatistics { Group = g, UniquePermissionsCount = UniqueObjects(data, g.LoginName, true) };
                }));
            return CollectedData.Limit(rows.OrderByDescending(r => r.UniquePermissionsCount).ThenBy(r => r.Group.Title), filter);
        }

        public async Task<List<SPRoleAssignment>> GetRoleAssignments(List<SMResource> resources, AuditFilter filter)
        {
            var rows = new List<SPRoleAssignment>();
            foreach (var data in await CollectedData.Of(_store, resources))
                rows.AddRange(data.RoleAssignments.Select(r => new SPRoleAssignment
                {
                    ObjectUrl = r.ObjectUrl,
                    ItemUrl = r.ObjectUrl,
                    PrincipalName = r.PrincipalName,
                    IsGroup = r.IsGroup,
                    Member = new SMPrincipal { LoginName = r.PrincipalName, Name = r.PrincipalName, PrincipalType = r.IsGroup ? PrincipalType.SharePointGroup : PrincipalType.User },
                    RoleDefinitions = r.RoleDefinitions,
                    RoleDefs = string.Join(", ", r.RoleDefinitions),
                    SiteUrl = data.Site.Url,
                    WebTitle = (WebAt(data, r.ObjectUrl) ?? WebOf(data, r.ObjectUrl))?.Title,
                    // A site's or web's own assignments are at its address; the others are items'.
                    SPSiteObject = WebAt(data, r.ObjectUrl)?.Id == data.Site.SiteId ? SharePointSiteObject.Site : WebAt(data, r.ObjectUrl) != null ? SharePointSiteObject.Web : SharePointSiteObject.ListItem,
                    HasUniqueRoleAssignments = true
                }));
            return CollectedData.Limit(rows.OrderBy(r => r.SiteUrl).ThenBy(r => r.ObjectUrl), filter);
        }

        private async Task<List<UserStatistics>> Users(List<SMResource> resources, AuditFilter filter, Func<SMUser, bool> include)
        {
            var rows = new List<UserStatistics>();
            foreach (var data in await CollectedData.Of(_store, resources))
                rows.AddRange(data.Users.Where(include).Select(u =>
                {
                    u.SiteCollectionUrl = data.Site.Url;
                    u.Name = u.Name ?? u.Title;
                    u.PrincipalType = PrincipalType.User;
                    return new UserStatistics { User = u, UniquePermissionsCount = UniqueObjects(data, u.LoginName, false), GroupsCount = u.GroupsCount };
                }));
            return CollectedData.Limit(rows.OrderByDescending(r => r.UniquePermissionsCount).ThenBy(r => r.User.Title), filter);
        }

        /// <summary>Objects with unique permissions where the principal is given a level.</summary>
        private static int UniqueObjects(SiteCollectionData data, string loginName, bool isGroup)
        {
            return data.RoleAssignments.Where(r => r.IsGroup == isGroup && string.Equals(r.PrincipalName, loginName, StringComparison.OrdinalIgnoreCase))
                       .Select(r => r.ObjectUrl).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        }

        /// <summary>The web at this address (a site's or web's own role assignments are collected at it), else null.</summary>
        internal static SPO365Web WebAt(SiteCollectionData data, string objectUrl)
        {
            return data.Webs.FirstOrDefault(w => string.Equals((w.Url ?? string.Empty).TrimEnd('/'), (objectUrl ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The web whose lists hold the object: the list whose root folder is the longest prefix of its URL.</summary>
        internal static SPO365Web WebOf(SiteCollectionData data, string objectUrl)
        {
            var list = data.Lists.Where(l => !string.IsNullOrEmpty(l.Url) && objectUrl != null
                                            && (objectUrl.Equals(l.Url, StringComparison.OrdinalIgnoreCase) || objectUrl.StartsWith(l.Url + "/", StringComparison.OrdinalIgnoreCase)))
                                 .OrderByDescending(l => l.Url.Length).FirstOrDefault();
            return list == null ? null : data.Webs.FirstOrDefault(w => w.Id == list.WebId);
        }

        /// <summary>SharePoint's permission levels from the highest; a level not named here ranks below them.</summary>
        private static readonly string[] PermissionLevelRanks = { "Full Control", "Design", "Edit", "Contribute", "Read", "View Only", "Limited Access" };

        /// <summary>
        /// Each user given permissions directly on a site or its objects, with the highest level given to them there
        /// (e.g. "Full Control" over "Read"); the highest levels first, then by site and name. A
        /// limit above 0 keeps that many rows.
        /// </summary>
        public async Task<List<UserPrevileges>> GetUsersWithHighestPrevileges(Connection connection, List<SMResource> resources, int limit, AuditFilter filter)
        {
            var rows = new List<(int Rank, UserPrevileges Row)>();
            foreach (var data in await CollectedData.Of(_store, resources))
            {
                foreach (var user in data.RoleAssignments.Where(r => !r.IsGroup && r.RoleDefinitions.Count > 0)
                                                         .GroupBy(r => r.Member?.LoginName ?? r.PrincipalName, StringComparer.OrdinalIgnoreCase))
                {
                    var best = user.SelectMany(r => r.RoleDefinitions).OrderBy(Rank).First();
                    var assignment = user.First();
                    var smUser = data.Users.FirstOrDefault(u => string.Equals(u.LoginName, user.Key, StringComparison.OrdinalIgnoreCase))
                                 ?? new SMUser { Name = assignment.PrincipalName, LoginName = assignment.Member?.LoginName, Email = assignment.Member?.Email, Title = assignment.PrincipalName };
                    smUser.SiteCollectionUrl = data.Site.Url;
                    rows.Add((Rank(best), new UserPrevileges { User = smUser, HighestPrevilege = best, SiteName = data.Site.Title }));
                }
            }
            var ordered = CollectedData.Limit(rows.OrderBy(r => r.Rank).ThenBy(r => r.Row.SiteName).ThenBy(r => r.Row.User.Name).Select(r => r.Row), filter);
            return (limit > 0 ? ordered.Take(limit) : ordered).ToList();
        }

        private static int Rank(string permissionLevel)
        {
            int index = Array.FindIndex(PermissionLevelRanks, l => l.Equals(permissionLevel, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? PermissionLevelRanks.Length : index;
        }

        /// <summary>The collected users of the chosen sites, each with its site's address.</summary>
        public async Task<List<SMUser>> GetUsers(List<SMResource> resources, AuditFilter filter)
        {
            var users = new List<SMUser>();
            foreach (var data in await CollectedData.Of(_store, resources))
                users.AddRange(data.Users.Select(u =>
                {
                    u.SiteCollectionUrl = data.Site.Url;
                    return u;
                }));
            return CollectedData.Limit(users.OrderBy(u => u.SiteCollectionUrl).ThenBy(u => u.Name), filter);
        }

        /// <summary>The users whose accounts no longer exist in the directory (orphaned).</summary>
        public async Task<List<SMUser>> GetDeadAccounts(List<SMResource> resources, AuditFilter filter)
        {
            return CollectedData.Limit((await GetUsers(resources, null)).Where(u => u.IsOrphan), filter);
        }

        /// <summary>
        /// The users with no recorded activity in the period. Activities are recorded only in the
        /// tenant's audit log, which the data collection does not gather, so no user has one and
        /// every collected user is listed.
        /// </summary>
        public Task<List<SMUser>> GetUsersWithNoActivity(List<SMResource> resources, AuditFilter filter)
        {
            return GetUsers(resources, filter);
        }

        /// <summary>
        /// The users with the most activities. Activities are recorded only in the tenant's audit log, which the data collection
        /// does not gather: the stored data yields no rows and a total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMUser>> GetPopularUserActivities(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMUser>());
        }

        /// <summary>
        /// The external users with the most activities. Activities are recorded only in the tenant's audit log, which the data collection
        /// does not gather: the stored data yields no rows and a total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMUser>> GetTopExternalUserActivities(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMUser>());
        }

        /// <summary>
        /// The users with the most page visits. Activities are recorded only in the tenant's audit log, which the data collection
        /// does not gather: the stored data yields no rows and a total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMUser>> GetTopVisitors(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMUser>());
        }

        /// <summary>
        /// Activities by the platform (browser, desktop app, mobile ...) they came from. The platform
        /// is recorded only in the tenant's audit log, which the data collection does not gather, so
        /// the stored data yields no slices and the chart reports no data.
        /// </summary>
        public Task<List<ActivityData>> GetActivitiesByPlatform(Connection connection, List<SMResource> resources, DateTime from, DateTime to)
        {
            return Task.FromResult(new List<ActivityData> { new ActivityData { Name = "Platforms" } });
        }

        public void Dispose()
        {
        }
    }
}

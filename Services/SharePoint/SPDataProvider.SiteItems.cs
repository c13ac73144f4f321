/*
 * Lists and deletes a site's users, groups, permission levels and workflows by reading and
 * changing the server object that the provider's web belongs to. Every method takes the server's
 * SyncRoot lock for the whole read or change. A query and the deletions that follow it therefore
 * see one consistent state of principals, role definitions and webs. Users and groups both come
 * from the server's single principal collection, split by IsGroup and mapped by ToModel. Deleted
 * principals go through RemovePrincipal, which also strips memberships and role assignments. A
 * lookup that finds nothing throws InvalidOperationException, which stops a multi-item delete part
 * way with the earlier items already removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// The site items the site item and workflow explorers list and delete: users and groups (the
    /// server's principals), permission levels (the web's role definitions) and workflows.
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>Permission levels SharePoint keeps: they cannot be deleted.</summary>
        private static readonly string[] FixedPermissionLevels = { "Full Control", "Limited Access" };

        /// <summary>
        /// Groups and users are the same principal list, filtered by IsGroup and sorted by title.
        /// </summary>
        public List<SKPeopleOrGroupInfo> GetGroups() => Principals(Web.Server, true);

        public List<SKPeopleOrGroupInfo> GetUsers() => Principals(Web.Server, false);

        /// <summary>
        /// A role definition is only a name, so the model carries just Name. The fixed levels are
        /// listed here too, even though DeletePermissionLevels refuses to delete them.
        /// </summary>
        public List<SKPermission> GetPermissions()
        {
            // The Web property calls SharePointRequest.Web on every read, so it is read once into
            // a local and the lock and the query use the same web.
            var web = Web;
            lock (web.Server.SyncRoot)
                return web.RoleDefinitions.Select(r => new SKPermission { Name = r, SPSiteObject = SharePointSiteObject.SPPermissions }).ToList();
        }

        public List<SKPeopleOrGroupInfo> GetGroupUsers(Connection connection, SKPeopleOrGroupInfo group)
        {
            // This method can read another connection's server. A null connection falls back to
            // the provider's own, but the site URL is always the provider's.
            var server = SharePointRequest.Web(connection ?? Connection, SiteUrl).Server;
            // Members are mapped with ToModel, so nested groups among them come out marked
            // SPGroups and users SPUsers.
            lock (server.SyncRoot)
                return FindGroup(server, group).Members.OrderBy(m => m.Title).Select(ToModel).ToList();
        }

        /// <summary>
        /// With includeUsers false, Users is null rather than empty, so callers must check for
        /// null. With true, each member becomes an SKUser, whether it is a user or a nested group,
        /// and its SPSiteObject tells which.
        /// </summary>
        public SKGroup GetGroupProperty(SKPeopleOrGroupInfo group, bool includeUsers)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
            {
                var found = FindGroup(server, group);
                return new SKGroup
                {
                    ID = found.Id,
                    Title = found.Title,
                    LoginName = found.LoginName,
                    Description = found.Description,
                    OwnerTitle = found.Owner?.Title,
                    OnlyAllowMembersViewMembership = found.OnlyAllowMembersViewMembership,
                    AllowMembersEditMembership = found.AllowMembersEditMembership,
                    AllowRequestToJoinLeave = found.AllowRequestToJoinLeave,
                    AutoAcceptRequestToJoinLeave = found.AutoAcceptRequestToJoinLeave,
                    RequestToJoinLeaveEmailSetting = found.RequestToJoinLeaveEmailSetting,
                    SPSiteObject = SharePointSiteObject.SPGroups,
                    Users = includeUsers
                        ? found.Members.Select(m => new SKUser { ID = m.Id, Name = m.Title, LoginName = m.LoginName, Email = m.Email, SPSiteObject = m.IsGroup ? SharePointSiteObject.SPGroups : SharePointSiteObject.SPUsers }).ToList()
                        : null
                };
            }
        }

        /// <summary>
        /// Groups are removed one at a time under a single lock. If a later group is not found,
        /// FindGroup throws and the groups before it stay deleted. A null list deletes nothing.
        /// </summary>
        public void DeleteGroups(List<SKPeopleOrGroupInfo> groups)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
                foreach (var group in groups ?? new List<SKPeopleOrGroupInfo>())
                    RemovePrincipal(server, FindGroup(server, group));
        }

        public void DeleteUsers(List<string> loginNames)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
            {
                foreach (var loginName in loginNames ?? new List<string>())
                {
                    // Users are matched by login name, ignoring case, and groups are skipped. A
                    // group sharing that login name is therefore never removed here.
                    var user = server.Principals.FirstOrDefault(p => !p.IsGroup && string.Equals(p.LoginName, loginName, StringComparison.OrdinalIgnoreCase))
                               ?? throw new InvalidOperationException($"User '{loginName}' does not exist in the site.");
                    RemovePrincipal(server, user);
                }
            }
        }

        public void DeleteGroupUsers(List<SKPeopleOrGroupInfo> users, int groupId)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
            {
                // The group is found by id only, not by id and then name as FindGroup does.
                var group = server.Principals.FirstOrDefault(p => p.IsGroup && p.Id == groupId)
                            ?? throw new InvalidOperationException($"Group {groupId} does not exist in the site.");
                // Removing a member only takes it out of this group; the principal stays on the
                // server with its role assignments. A login name that is not in the group removes
                // nothing and raises no error, unlike DeleteUsers.
                foreach (var user in users ?? new List<SKPeopleOrGroupInfo>())
                    group.Members.RemoveAll(m => string.Equals(m.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The levels go from the web and from every role assignment on the server's webs that held them.</summary>
        public void DeletePermissionLevels(List<SKPermission> permissions)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                foreach (var permission in permissions ?? new List<SKPermission>())
                {
                    // This check comes before any removal, so a fixed level throws before its own
                    // entry changes anything. Levels earlier in the list are already gone by then.
                    if (FixedPermissionLevels.Contains(permission.Name, StringComparer.OrdinalIgnoreCase))
                        throw new InvalidOperationException($"The permission level '{permission.Name}' cannot be deleted.");
                    // The count RemoveAll returns doubles as the existence check: zero matches
                    // means the name is unknown.
                    if (web.RoleDefinitions.RemoveAll(r => r.Equals(permission.Name, StringComparison.OrdinalIgnoreCase)) == 0)
                        throw new InvalidOperationException($"Permission level '{permission.Name}' does not exist in the site.");
                    foreach (var assignment in web.Server.Webs.SelectMany(w => w.RoleAssignments))
                        assignment.Roles.RemoveAll(r => r.Equals(permission.Name, StringComparison.OrdinalIgnoreCase));
                    // An assignment left with no roles is dropped, so a principal that held only
                    // this level loses its assignment entirely. Example: after deleting
                    // Contribute, an assignment with [Contribute] becomes empty and is removed,
                    // while one with [Read, Contribute] keeps Read.
                    foreach (var w in web.Server.Webs)
                        w.RoleAssignments.RemoveAll(a => a.Roles.Count == 0);
                }
            }
        }

        public List<SKWorkFlow> GetWorkflows()
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // Workflows are sorted by name. If a list workflow's associated list is gone,
                // GetListById gives null and the URL comes out as just the server's base URL.
                return web.Workflows.OrderBy(w => w.Name).Select(w => new SKWorkFlow
                {
                    ID = w.Id,
                    Name = w.Name,
                    Description = w.Description,
                    AssociatedListId = w.AssociatedListId,
                    TaskListId = w.TaskListId,
                    WorkflowHistoryId = w.HistoryListId,
                    PlatformType = w.PlatformType,
                    RestrictToType = w.RestrictToType,
                    IsReusable = w.IsReusable,
                    // A list workflow's address is its list's; a reusable one's is the web's.
                    Url = w.IsReusable ? web.Url : web.Server.BaseUrl + web.GetListById(w.AssociatedListId)?.RootFolderUrl,
                    SPSiteObject = SharePointSiteObject.WorkFlow
                }).ToList();
            }
        }

        public void DeleteWorkflow(SKWorkFlow workflow)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // A null workflow and one whose ID matches nothing both throw. For null, the name
                // in the message is empty.
                if (workflow == null || web.Workflows.RemoveAll(w => w.Id == workflow.ID) == 0)
                    throw new InvalidOperationException($"Workflow '{workflow?.Name}' does not exist in the site.");
            }
        }

        /// <summary>
        /// The method is static and given the server, so it takes the lock itself. GetGroups and
        /// GetUsers call it without holding one.
        /// </summary>
        private static List<SKPeopleOrGroupInfo> Principals(SharePointServer server, bool groups)
        {
            lock (server.SyncRoot)
                return server.Principals.Where(p => p.IsGroup == groups).OrderBy(p => p.Title).Select(ToModel).ToList();
        }

        /// <summary>
        /// Title becomes Name. LoginName is the value DeleteUsers and DeleteGroupUsers later match
        /// on, ignoring case.
        /// </summary>
        private static SKPeopleOrGroupInfo ToModel(SPPrincipal principal)
        {
            return new SKPeopleOrGroupInfo
            {
                ID = principal.Id,
                Name = principal.Title,
                LoginName = principal.LoginName,
                Email = principal.Email,
                IsResolved = true,
                SPSiteObject = principal.IsGroup ? SharePointSiteObject.SPGroups : SharePointSiteObject.SPUsers
            };
        }

        /// <summary>The group the entry names (by id, else by name); throws when it is gone.</summary>
        private static SPPrincipal FindGroup(SharePointServer server, SKPeopleOrGroupInfo group)
        {
            // The id is tried first. Only when no group has that id is the name tried, ignoring
            // case, so an entry with an outdated id still finds a group of the same name. A null
            // entry matches neither and throws.
            return server.Principals.FirstOrDefault(p => p.IsGroup && group != null && p.Id == group.ID)
                   ?? server.Principals.FirstOrDefault(p => p.IsGroup && group != null && string.Equals(p.Title, group.Name, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException($"Group '{group?.Name}' does not exist in the site.");
        }

        /// <summary>A deleted principal leaves the server, every group it was in and every role assignment it held.</summary>
        private static void RemovePrincipal(SharePointServer server, SPPrincipal principal)
        {
            // The principal leaves the server's list first, so when it is itself a group, the loop
            // over the remaining groups no longer visits it.
            server.Principals.Remove(principal);
            foreach (var group in server.Principals.Where(p => p.IsGroup))
                group.Members.Remove(principal);
            foreach (var web in server.Webs)
                web.RoleAssignments.RemoveAll(a => a.Principal == principal);
        }
    }
}

/*
 * Serves the Security Manager's requests against a SharePoint server object model. It resolves a
 * web from a connection and URL, reads webs, site collections, lists, groups and role assignments,
 * and grants or removes permissions. Grants go through GrantOnWeb, GrantOnList and GrantOnItem;
 * GrantBelow widens them to lists and items with their own permissions, and Invite mails the
 * people afterwards. Removals run through Find and Below. Principals are matched or ensured by
 * login name, then e-mail, then name. Reads and writes of the server's shared collections take the
 * server's SyncRoot, and batch results are joined with non-short-circuit & so that every step
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>
    /// The Security Manager's requests to the SharePoint server at the site URL they are given.
    /// Each action that changes something answers whether every part of it succeeded; failures are
    /// logged, not thrown, so one bad principal or site does not stop the others.
    /// </summary>
    public partial class SKSecurityManager : SharePointServiceBase, ISecurityManager
    {
        /// <summary>The level a grant gives when none is chosen: the least one that lets people see the site.</summary>
        public const string DefaultPermissionLevel = "Read";

        /// <summary>Levels SharePoint gives by itself; they are not offered for granting.</summary>
        private static readonly string[] HiddenLevels = { "Limited Access" };

        public SKSecurityManager(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<bool> WebHasUniqueRoleAssignments(Connection connection, string siteUrl)
        {
            return Task.FromResult(Web(connection, siteUrl).HasUniqueRoleAssignments);
        }

        public Task<Resource> FillCurrentWeb(Connection connection, string siteUrl, Resource resource)
        {
            var web = Web(connection, siteUrl);
            // A null resource is replaced by a new one. Otherwise the given one is filled in place
            // and returned, with the web's Guid in "d" format (hyphens, no braces) as its ID.
            resource = resource ?? new Resource();
            resource.ID = web.Id.ToString("d");
            resource.Name = web.Title;
            resource.Url = web.Url;
            resource.SiteUrl = web.Url;
            resource.SiteCollectionUrl = SiteCollectionOf(web).Url;
            return Task.FromResult(resource);
        }

        public Task<List<SKWeb>> GetWebs(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            lock (web.Server.SyncRoot)
            {
                // Lists only the direct children, whose ParentWeb is this web, sorted by title.
                // Each child's SiteUrl is the root of its own site collection.
                return Task.FromResult(web.Server.Webs.Where(w => w.ParentWeb == web).OrderBy(w => w.Title)
                    .Select(w => new SKWeb { Id = w.Id.ToString("d"), Title = w.Title, Url = w.Url, ServerRelativeUrl = w.ServerRelativeUrl, SiteUrl = SiteCollectionOf(w).Url, IsRootWeb = false, HasUniqueRoleAssignments = w.HasUniqueRoleAssignments })
                    .ToList());
            }
        }

        /// <summary>A server is one web application here: its root web's address.</summary>
        public Task<List<SKWebApplication>> GetWebAppList(Connection connection, string siteUrl)
        {
            var server = Web(connection, siteUrl).Server;
            SPWeb root;
            lock (server.SyncRoot)
                root = server.Webs.FirstOrDefault(w => w.ServerRelativeUrl == "/");
            return Task.FromResult(new List<SKWebApplication>
            {
                new SKWebApplication { Id = (root?.Id ?? Guid.Empty).ToString("d"), Name = root?.Title ?? server.BaseUrl, Url = server.BaseUrl }
            });
        }

        public Task<List<string>> GetSiteCollectionList(Connection connection, Resource webApplication)
        {
            // The web application's SiteUrl is preferred over its Url to reach the server, and
            // every site collection root on that server is returned by its URL.
            return Task.FromResult(SiteCollections(Web(connection, webApplication?.SiteUrl ?? webApplication?.Url).Server).Select(w => w.Url).ToList());
        }

        public Task<SKWeb> GetSiteCollection(Connection connection, string webApplicationId, string siteCollectionUrl)
        {
            // The server is looked up directly from the URL rather than through the connection.
            var server = SharePointServer.At(siteCollectionUrl);
            // The URL is matched against the roots with case ignored, after its trailing slashes
            // are trimmed. No server, or no matching root, gives null.
            var web = server == null ? null : SiteCollections(server).FirstOrDefault(w => string.Equals(w.Url, siteCollectionUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(web == null ? null : new SKWeb
            {
                Id = web.Id.ToString("d"), Title = web.Title, Url = web.Url, ServerRelativeUrl = web.ServerRelativeUrl, SiteUrl = web.Url,
                IsRootWeb = true, HasUniqueRoleAssignments = web.HasUniqueRoleAssignments
            });
        }

        public Task<List<Resource>> GetOnlineSiteCollection(Connection connection, string siteUrl)
        {
            // Personal sites are left out. The root at "/" is tagged TenantRoot and every other
            // root SiteCollection.
            return Task.FromResult(SiteCollections(Web(connection, siteUrl).Server).Where(w => !IsPersonalSite(w))
                .Select(w => SiteCollectionResource(w, w.ServerRelativeUrl == "/" ? SharePointSiteObject.TenantRoot : SharePointSiteObject.SiteCollection)).ToList());
        }

        public Task<List<Resource>> GetOneDriveResources(Connection connection, string siteUrl)
        {
            // Only the roots under the personal managed path, each tagged as a site collection.
            return Task.FromResult(SiteCollections(Web(connection, siteUrl).Server).Where(IsPersonalSite)
                .Select(w => SiteCollectionResource(w, SharePointSiteObject.SiteCollection)).ToList());
        }

        /// <summary>The root web and the top webs of the managed paths (sites/, teams/, personal/).</summary>
        private static List<SPWeb> SiteCollections(SharePointServer server)
        {
            lock (server.SyncRoot)
                return server.Webs.Where(w => w.ServerRelativeUrl == "/" || ManagedPaths.Any(p => w.ServerRelativeUrl.StartsWith(p, StringComparison.OrdinalIgnoreCase)
                                                 && w.ServerRelativeUrl.Substring(p.Length).Trim('/').IndexOf('/') < 0))
                             .OrderBy(w => w.ServerRelativeUrl.Length).ThenBy(w => w.Title).ToList();
        }

        /// <summary>
        /// Each prefix ends in "/", so a path such as "/sitesx" does not pass for "/sites/".
        /// </summary>
        private static readonly string[] ManagedPaths = { "/sites/", "/teams/", "/personal/" };

        private static bool IsPersonalSite(SPWeb web) => web.ServerRelativeUrl.StartsWith("/personal/", StringComparison.OrdinalIgnoreCase);

        private static Resource SiteCollectionResource(SPWeb web, SharePointSiteObject nodeType)
        {
            return new Resource(nodeType)
            {
                ID = web.Id.ToString("d"), Name = web.Title, Url = web.Url, SiteUrl = web.Url, SiteCollectionUrl = web.Url,
                HasUniquePermission = web.HasUniqueRoleAssignments
            };
        }

        public Task<List<SKListBase>> GetLists(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            lock (web.Server.SyncRoot)
            {
                // Each list's URL comes from SharePointRequest.ToModel. Libraries are tagged
                // Library and other lists List.
                return Task.FromResult(web.Lists.OrderBy(l => l.Title).Select(l => new SKListBase
                {
                    Id = l.Id,
                    Title = l.Title,
                    Url = SharePointRequest.ToModel(l).Url,
                    SiteUrl = web.Url,
                    SPSiteObject = l.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                    ItemCount = l.Items.Count,
                    HasUniqueRoleAssignments = l.HasUniqueRoleAssignments
                }).ToList());
            }
        }

        public Task<List<SKMRoleAssignment>> GetRoleAssignments(Connection connection, string siteUrl, Guid? listId)
        {
            var web = Web(connection, siteUrl);
            var list = ListOf(web, listId);
            // With a list id, the list's effective assignments are read (ListOf throws for an
            // unknown id); without one, the web's are read. The list, or null, goes into each
            // model to set its URL and scope.
            var result = (list?.EffectiveRoleAssignments ?? web.EffectiveRoleAssignments).Select(a => ToModel(web, a, list)).ToList();
            return Task.FromResult(result);
        }

        public Task<List<SMPermissionLevel>> GetPermissionLevels(Connection connection, string siteUrl)
        {
            return Task.FromResult(Levels(Web(connection, siteUrl)));
        }

        public Task<Dictionary<string, List<SMPermissionLevel>>> GetPermissionsLevelsAsDictionary(Connection connection, List<SMResource> resources)
        {
            var result = new Dictionary<string, List<SMPermissionLevel>>();
            foreach (var resource in resources ?? new List<SMResource>())
            {
                var web = Web(connection, resource.Url);
                // Results are keyed by the resource's title, or by the web's title when that is
                // empty. A later resource with the same key keeps the first one's levels, so two
                // sites sharing a title share one entry.
                string key = string.IsNullOrEmpty(resource.Title) ? web.Title : resource.Title;
                if (!result.ContainsKey(key))
                    result[key] = Levels(web);
            }
            return Task.FromResult(result);
        }

        public Task<bool> GrantPermission(Connection connection, string siteUrl, List<SMPrincipal> principals, List<SMPermissionLevel> levels,
            bool isPropagationAcknowledged, SMOptions options, Resource listOrItem)
        {
            var web = Web(connection, siteUrl);
            // Exactly one target is chosen: a list or library resource first, then an item at the
            // resource URL, else the web. Each branch grants, widens with GrantBelow where it
            // applies, and invites. & rather than && lets every step run even after one of them
            // fails.
            var list = ListFor(web, listOrItem);
            if (list != null)
                return Task.FromResult(GrantOnList(list, principals, levels) & GrantBelow(web, list, principals, levels, options)
                                       & Invite(new[] { (web, list.Title, web.Server.BaseUrl + list.RootFolderUrl) }, principals, options));
            // An item is looked up only when listOrItem has a URL, and that URL is first joined to
            // the web's server-relative URL.
            var item = listOrItem == null || string.IsNullOrEmpty(listOrItem.Url) ? null : SharePointRequest.ItemAt(web, SPWeb.Combine(web.ServerRelativeUrl, listOrItem.Url));
            if (item != null)
                return Task.FromResult(GrantOnItem(item, principals, levels)
                                       & Invite(new[] { (web, item.Name, web.Server.BaseUrl + (item.ServerRelativeUrl ?? item.List.RootFolderUrl)) }, principals, options));
            return Task.FromResult(GrantOnWeb(web, principals, levels, false) & GrantBelow(web, null, principals, levels, options)
                                   & Invite(new[] { (web, web.Title, web.Url) }, principals, options));
        }

        public Task<bool> GrantPermissions(Connection connection, List<Resource> resources, List<SMPrincipal> principals, bool isPermissionChecked,
            List<SMPermissionLevel> levels, SMOptions options)
        {
            var places = new List<(SPWeb, string, string)>();
            // Grants on each resource's SiteUrl, and below it as the options say, gathering every
            // site reached so that a single invitation names them all.
            bool success = GrantOnSites(connection, (resources ?? new List<Resource>()).Select(r => r.SiteUrl), principals, levels, options, places);
            return Task.FromResult(success & Invite(places, principals, options));
        }

        public Task<bool> GrantPermissions(Connection connection, List<SMResource> resources, List<SMPrincipal> principals, bool isPermissionChecked,
            List<SMPermissionLevel> levels, SMOptions options)
        {
            resources = resources ?? new List<SMResource>();
            bool success = true;
            var places = new List<(SPWeb, string, string)>();
            // A list is found by its title in its web.
            foreach (var resource in resources.Where(r => r.SPSiteObject == SharePointSiteObject.List || r.SPSiteObject == SharePointSiteObject.Library))
            {
                // SiteUrl gives the list's web. A title missing there is logged, counted as a
                // failure, and the next resource is tried.
                var web = Web(connection, resource.SiteUrl);
                SPList list;
                lock (web.Server.SyncRoot)
                    list = web.Lists.FirstOrDefault(l => string.Equals(l.Title, resource.Title, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                {
                    Logger?.LogInfoMessage($"GrantPermissions: the list '{resource.Title}' is not in {web.Url}.");
                    success = false;
                    continue;
                }
                // Both the list grant and GrantBelow run. The list joins places even when a grant
                // on it failed, so its people are still invited.
                success &= GrantOnList(list, principals, levels) & GrantBelow(web, list, principals, levels, options);
                places.Add((web, list.Title, web.Server.BaseUrl + list.RootFolderUrl));
            }
            // Everything that is not a list or library is treated as a site and located by its
            // Url, not its SiteUrl.
            var sites = resources.Where(r => r.SPSiteObject != SharePointSiteObject.List && r.SPSiteObject != SharePointSiteObject.Library).Select(r => r.Url).ToList();
            // GrantOnSites stands first in this expression so that it runs even when a list grant
            // has already failed.
            success = GrantOnSites(connection, sites, principals, levels, options, places) && success;
            return Task.FromResult(success & Invite(places, principals, options));
        }

        /// <summary>
        /// Processes each assignment in turn. The assignment's list is found by root folder URL,
        /// the list or web stops inheriting (copying inherited assignments when asked), and then
        /// the principal's assignment is removed. A principal that is not found, or that has
        /// nothing to remove, is logged and fails the call, but the other assignments are still
        /// processed. Every assignment gets a report row either way.
        /// </summary>
        public Task<bool> RemoveRoleAssignments(Connection connection, string siteUrl, List<SKMRoleAssignment> roleAssignments, bool copyRoleAssignments)
        {
            var web = Web(connection, siteUrl);
            bool success = true;
            foreach (var assignment in roleAssignments)
            {
                // An assignment read on a list (ListUrl) is taken from that list.
                SPList list;
                lock (web.Server.SyncRoot)
                    list = string.IsNullOrEmpty(assignment.ListUrl) ? null
                        : web.Lists.FirstOrDefault(l => string.Equals(l.RootFolderUrl, assignment.ListUrl, StringComparison.OrdinalIgnoreCase));
                var principal = Find(web, assignment.Member);
                bool removed;
                if (list != null)
                {
                    // Inheritance is broken before the removal because an inherited assignment can
                    // only be taken from an object that keeps its own permissions. The break
                    // happens even when the principal is null.
                    list.BreakRoleInheritance(copyRoleAssignments);
                    removed = principal != null && list.RemoveRoleAssignment(principal);
                }
                else
                {
                    web.BreakRoleInheritance(copyRoleAssignments);
                    removed = principal != null && web.RemoveRoleAssignment(principal);
                }
                // The error text is null on success, so the report row then carries no message.
                string error = removed ? null : $"'{assignment.Member?.Name}' has no permissions on {list?.Title ?? web.Url}.";
                if (!removed)
                {
                    Logger?.LogInfoMessage("RemoveRoleAssignments: " + error);
                    success = false;
                }
                // One session report row per assignment, as the removal dialogs' reports show them.
                MigrationConfig?.NotifySMItemTransferred(SMHelper.CreateSMTransferredItem(assignment.Member?.Name, list != null ? SharePointSiteObject.List : SharePointSiteObject.Site,
                    ReportResource(web, list), SecurityActionType.RemovePermissions, removed ? ItemMigrationStatus.Success : ItemMigrationStatus.Failed, error));
            }
            return Task.FromResult(success);
        }

        /// <summary>
        /// A principal with none of the levels on a site is not an error: only a site or list that
        /// can't be reached makes the removal fail.
        /// </summary>
        public Task<bool> RemovePermissions(Connection connection, List<SMResource> resources, List<SMPrincipal> principals, List<SMPermissionLevel> levels,
            bool removeAll, SMOptions options)
        {
            bool success = true;
            resources = resources ?? new List<SMResource>();
            // A list or library (SiteUrl its web, Url its root folder) loses the levels itself and, with Items, on its items with their own permissions.
            var onLists = resources.Where(r => r.SPSiteObject == SharePointSiteObject.List || r.SPSiteObject == SharePointSiteObject.Library).ToList();
            // Sites and lists are merged into one list of (web, list) places, where a site keeps a
            // null list. Expand adds every web below a site when CanIncludeSubSites is set.
            var places = Expand(connection, resources.Except(onLists).Select(r => r.Url), options?.CanIncludeSubSites == true).Select(w => (Web: w, List: (SPList)null)).ToList();
            foreach (var resource in onLists)
            {
                var web = Web(connection, resource.SiteUrl);
                // The resource's Url is the list's root folder, so a Resource with no ID is built
                // to make ListFor match by URL.
                var list = ListFor(web, new Resource(resource.SPSiteObject) { Url = resource.Url });
                if (list != null)
                    places.Add((web, list));
                else
                {
                    Logger?.LogInfoMessage($"RemovePermissions: the list '{resource.Url}' is not in {web.Url}.");
                    success = false;
                }
            }
            foreach (var (site, onList) in places)
            {
                try
                {
                    var web = site;
                    // With removeAll the level names are null. Otherwise they are the chosen
                    // names, or an empty list when levels is null.
                    var names = removeAll ? null : (levels ?? new List<SMPermissionLevel>()).Select(l => l.Name).ToList();
                    var (lists, items) = Below(web, onList, options);
                    foreach (var principal in principals ?? new List<SMPrincipal>())
                    {
                        // A principal the server cannot resolve is skipped without turning the
                        // answer false.
                        var found = Find(web, principal);
                        if (found == null)
                            continue;
                        // Lists and items below lose the levels before the check that follows, so
                        // they are cleaned even when the place itself gives the principal nothing.
                        lists.ForEach(l => l.RemoveRoleAssignment(found, names));
                        items.ForEach(i => i.RemoveRoleAssignment(found, names));
                        // Only an assignment held by the principal itself counts. Someone who
                        // reaches the place only through a group is left alone here.
                        if (!(onList?.EffectiveRoleAssignments ?? web.EffectiveRoleAssignments).Any(a => a.Principal == found))
                            continue;
                        if (onList != null)
                        {
                            // Breaking with a copy keeps everyone else's inherited permissions in
                            // place, so only this principal's are taken away.
                            onList.BreakRoleInheritance(true);
                            onList.RemoveRoleAssignment(found, names);
                        }
                        else
                        {
                            web.BreakRoleInheritance(true);
                            web.RemoveRoleAssignment(found, names);
                        }
                        // One session report row per principal whose permissions went.
                        MigrationConfig?.NotifySMItemTransferred(SMHelper.CreateSMTransferredItem(principal.Name, onList != null ? SharePointSiteObject.List : SharePointSiteObject.Site,
                            ReportResource(web, onList), removeAll ? SecurityActionType.RemoveUniquePermissions : SecurityActionType.RemovePermissions));
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException(ex, $"RemovePermissions: {site.Url}: ");
                    MigrationConfig?.NotifySMItemTransferred(SMHelper.CreateSMTransferredItem("Remove Permissions", SharePointSiteObject.Site,
                        new SMResource { Url = site.Url, SiteUrl = site.Url }, removeAll ? SecurityActionType.RemoveUniquePermissions : SecurityActionType.RemovePermissions, ItemMigrationStatus.Failed, ex.Message));
                    success = false;
                }
            }
            return Task.FromResult(success);
        }

        public Task<List<SKMRoleAssignment>> StartCheckPermissions(Connection connection, List<SMPrincipal> principals, Resource resource)
        {
            var web = Web(connection, resource?.SiteUrl);
            var result = new List<SKMRoleAssignment>();
            // A list or library resource is checked on the list itself.
            var list = ListFor(web, resource);
            // Effective assignments are used, so an object that inherits shows what it gets from
            // above.
            var assignments = list?.EffectiveRoleAssignments ?? web.EffectiveRoleAssignments;
            foreach (var principal in principals ?? new List<SMPrincipal>())
            {
                var found = Find(web, principal);
                if (found == null)
                    continue;
                foreach (var assignment in assignments)
                {
                    // Returns the principal's own assignments and, for a user, each group
                    // assignment whose group lists the user directly as a member.
                    if (assignment.Principal == found)
                        result.Add(ToModel(web, assignment, list));
                    else if (assignment.Principal.IsGroup && !found.IsGroup && assignment.Principal.Members.Contains(found))
                    {
                        // A row for access through a group keeps the group in GroupUser and names
                        // the user as Member and PrincipalName, so the caller sees both.
                        var viaGroup = ToModel(web, assignment, list);
                        viaGroup.GroupUser = viaGroup.Member;
                        viaGroup.Member = ToModel(found);
                        viaGroup.PrincipalName = found.Title;
                        viaGroup.IsGroup = false;
                        result.Add(viaGroup);
                    }
                }
            }
            return Task.FromResult(result);
        }

        public Task<List<SMGroup>> GetGroups(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            lock (web.Server.SyncRoot)
                return Task.FromResult(web.Server.Principals.Where(p => p.IsGroup).Select(p => ToGroup(web, p, false)).ToList());
        }

        public Task<List<SMUser>> GetGroupUsers(Connection connection, SMGroup group, string siteCollectionUrl)
        {
            var web = Web(connection, siteCollectionUrl);
            // FindGroup throws when the group cannot be found, and that exception reaches the
            // caller.
            var found = FindGroup(web, group);
            lock (web.Server.SyncRoot)
                return Task.FromResult(found.Members.Select(m => (SMUser)ToModel(m)).ToList());
        }

        public Task<bool> AddUsersToGroups(Connection connection, List<SMUser> users, List<SMGroup> groups)
        {
            bool success = true;
            foreach (var group in groups ?? new List<SMGroup>())
            {
                try
                {
                    // Each group is reached through its own SiteCollectionUrl. A group that cannot
                    // be found fails only itself, through the catch below.
                    var web = Web(connection, group.SiteCollectionUrl);
                    var found = FindGroup(web, group);
                    foreach (var user in users ?? new List<SMUser>())
                    {
                        // Users are ensured on the server as users, never as groups, so a missing
                        // account is created rather than skipped.
                        var principal = web.Server.EnsurePrincipal(NameOf(user), false);
                        lock (web.Server.SyncRoot)
                            if (!found.Members.Contains(principal))
                                found.Members.Add(principal);
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException(ex, $"AddUsersToGroups: '{group.Name}': ");
                    success = false;
                }
            }
            return Task.FromResult(success);
        }

        public Task<bool> DeleteUsersFromGroups(Connection connection, List<SMUser> users, List<SMGroup> groups)
        {
            bool success = true;
            foreach (var group in groups ?? new List<SMGroup>())
                success &= RemoveMembers(Web(connection, group.SiteCollectionUrl), users, group);
            return Task.FromResult(success);
        }

        public Task<bool> DeleteGroupUsers(Connection connection, string siteUrl, List<SMUser> users, SMGroup group)
        {
            return Task.FromResult(RemoveMembers(Web(connection, siteUrl), users, group));
        }

        public Task<SMGroup> GetCurrentUserPermissionsOnGroup(Connection connection, string siteUrl, SMGroup group)
        {
            var web = Web(connection, siteUrl);
            // Passing false leaves the group's Users empty. The variant below passes true to
            // include the members.
            return Task.FromResult(ToGroup(web, FindGroup(web, group), false));
        }

        public Task<SMGroup> GetCurrentUserPermissionsOnGroupAndUsers(Connection connection, string siteUrl, SMGroup group)
        {
            var web = Web(connection, siteUrl);
            return Task.FromResult(ToGroup(web, FindGroup(web, group), true));
        }

        public Task<SKAssociatedGroups> GetDefaultGroups(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            return Task.FromResult(new SKAssociatedGroups
            {
                AssociatedOwnerGroup = web.AssociatedOwnerGroup == null ? null : ToGroup(web, web.AssociatedOwnerGroup, false),
                AssociatedMemberGroup = web.AssociatedMemberGroup == null ? null : ToGroup(web, web.AssociatedMemberGroup, false),
                AssociatedVisitorGroup = web.AssociatedVisitorGroup == null ? null : ToGroup(web, web.AssociatedVisitorGroup, false),
                IsOwnerGroupExists = web.AssociatedOwnerGroup != null,
                IsMemberGroupExists = web.AssociatedMemberGroup != null,
                IsVisitorGroupExists = web.AssociatedVisitorGroup != null
            });
        }

        public Task<SMUser> GetCurrentUser(Connection connection, string siteUrl)
        {
            return Task.FromResult((SMUser)ToModel(Web(connection, siteUrl).Server.CurrentUser));
        }

        /// <summary>
        /// Owners get Full Control, members Contribute and visitors Read on the site, which stops
        /// inheriting (keeping what it inherited) when it has no permissions of its own. A group
        /// marked as new must not exist yet; the current user owns the groups it creates.
        /// </summary>
        public Task<bool> SetupDefaultGroups(Connection connection, Resource site, SKAssociatedGroups groups)
        {
            var web = Web(connection, site.SiteUrl);
            bool success = true;
            // The three entries pair each group with its exists flag and its level. made uses the
            // same indexes, 0 for owners, 1 for members and 2 for visitors.
            var roles = new[]
            {
                Tuple.Create(groups.AssociatedOwnerGroup, groups.IsOwnerGroupExists, "Full Control"),
                Tuple.Create(groups.AssociatedMemberGroup, groups.IsMemberGroupExists, "Contribute"),
                Tuple.Create(groups.AssociatedVisitorGroup, groups.IsVisitorGroupExists, "Read")
            };
            var made = new SPPrincipal[3];
            for (int i = 0; i < roles.Length; i++)
            {
                var group = roles[i].Item1;
                // A role with no group is skipped and keeps the web's current associated group.
                if (group == null)
                    continue;
                try
                {
                    SPPrincipal principal;
                    if (roles[i].Item2)
                        principal = FindGroup(web, group);
                    else
                    {
                        // A new group is refused when a group with its name already resolves.
                        if (web.Server.ResolvePrincipal(group.Name, true) != null)
                            throw new InvalidOperationException($"The group '{group.Name}' already exists.");
                        principal = web.Server.AddGroup(group.Name);
                        lock (web.Server.SyncRoot)
                        {
                            principal.Description = group.Description;
                            principal.Owner = web.Server.CurrentUser;
                        }
                    }
                    foreach (var user in group.Users ?? new List<SMUser>())
                    {
                        var member = web.Server.EnsurePrincipal(NameOf(user), false);
                        lock (web.Server.SyncRoot)
                            if (!principal.Members.Contains(member))
                                principal.Members.Add(member);
                    }
                    // Runs before each assignment, so the level lands on the web's own permissions
                    // and the inherited ones are kept.
                    web.BreakRoleInheritance(true);
                    web.AddRoleAssignment(principal, roles[i].Item3);
                    // Only groups that received their level are recorded, so a failed role keeps
                    // the web's old association.
                    made[i] = principal;
                }
                catch (Exception ex)
                {
                    Logger?.LogException(ex, $"SetupDefaultGroups: '{group.Name}': ");
                    success = false;
                }
            }
            lock (web.Server.SyncRoot)
            {
                // Associations change only for the roles that succeeded.
                web.AssociatedOwnerGroup = made[0] ?? web.AssociatedOwnerGroup;
                web.AssociatedMemberGroup = made[1] ?? web.AssociatedMemberGroup;
                web.AssociatedVisitorGroup = made[2] ?? web.AssociatedVisitorGroup;
            }
            return Task.FromResult(success);
        }

        public Task<bool?> HasMembersCanShare(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            // Reads the web's MembersCanShare as a nullable, which is null when no web is
            // returned.
            return Task.FromResult<bool?>(web?.MembersCanShare);
        }

        /// <summary>Grants on the sites (and their sub-sites, lists and items as the options ask); adds each site to places.</summary>
        private bool GrantOnSites(Connection connection, IEnumerable<string> siteUrls, List<SMPrincipal> principals, List<SMPermissionLevel> levels, SMOptions options,
            List<(SPWeb, string, string)> places)
        {
            bool success = true;
            foreach (var web in Expand(connection, siteUrls, options?.CanIncludeSubSites == true))
            {
                // Sites use skipMissingLevels true, since a level chosen for several sites may
                // exist on only some of them. The site joins places whatever the result.
                success &= GrantOnWeb(web, principals, levels, true) & GrantBelow(web, null, principals, levels, options);
                places.Add((web, web.Title, web.Url));
            }
            return success;
        }

        /// <summary>
        /// What Grant's "Lists and libraries" and "Items" boxes add to a grant on a site (Items also to one on a list):
        /// the site's lists and libraries with their own permissions, and the items with their own permissions; inheriting
        /// ones already get the grant. People only added to groups reach what the groups reach.
        /// </summary>
        private bool GrantBelow(SPWeb web, SPList onList, List<SMPrincipal> principals, List<SMPermissionLevel> levels, SMOptions options)
        {
            // Group choices are dropped here, because the membership they give already reaches the
            // lists and items.
            var direct = (levels ?? new List<SMPermissionLevel>()).Where(l => !IsGroupChoice(l)).ToList();
            // Example: levels [group Members] leaves direct empty with a count of 1, so the method
            // answers true without granting anything below. With null or empty levels it carries
            // on, and LevelNames later falls back to Read.
            if (direct.Count == 0 && levels?.Count > 0)
                return true;
            var (lists, items) = Below(web, onList, options);
            // Aggregate with & runs every grant and keeps any false.
            return lists.Aggregate(true, (success, list) => GrantOnList(list, principals, direct) & success)
                   & items.Aggregate(true, (success, item) => GrantOnItem(item, principals, direct) & success);
        }

        /// <summary>
        /// What the "Lists and libraries" and "Items" boxes reach below a site (or, Items, below the list onList): its
        /// lists and libraries with their own permissions, and the items with their own permissions.
        /// </summary>
        private static (List<SPList> Lists, List<SPListItem> Items) Below(SPWeb web, SPList onList, SMOptions options)
        {
            // Lists are added only for a site (onList null) with CanIncludeLists. Items come from
            // the one list, or from every list of the web, when CanIncludeItems is set, whatever
            // CanIncludeLists says.
            bool lists = onList == null && options?.CanIncludeLists == true, items = options?.CanIncludeItems == true;
            lock (web.Server.SyncRoot)
            {
                var below = onList != null ? new List<SPList> { onList } : web.Lists.ToList();
                return (lists ? below.Where(l => l.HasUniqueRoleAssignments).ToList() : new List<SPList>(),
                        items ? below.SelectMany(l => l.Items).Where(i => i.HasUniqueRoleAssignments).ToList() : new List<SPListItem>());
            }
        }

        /// <summary>
        /// The invitation a SharePoint server sends when asked to: the dialog's text and where access was given (name,
        /// URL), mailed to each person granted access who has an e-mail address (a SharePoint group has none).
        /// </summary>
        private bool Invite(IList<(SPWeb Web, string Name, string Url)> places, List<SMPrincipal> principals, SMOptions options)
        {
            // With no mail option or no places there is nothing to send, and that counts as
            // success.
            if (options?.CanSendEmail != true || places.Count == 0)
                return true;
            bool success = true;
            // The dialog's text is HTML-encoded and its newlines become <br/>. Each place becomes
            // a link whose name is encoded.
            string body = "<p>" + WebUtility.HtmlEncode(options.EmailContent ?? string.Empty).Replace("\n", "<br/>") + "</p><p>"
                          + string.Join("<br/>", places.Select(p => $"<a href=\"{p.Url}\">{WebUtility.HtmlEncode(p.Name)}</a>")) + "</p>";
            using (var mail = new EmailHelper())
            {
                foreach (var principal in principals ?? new List<SMPrincipal>())
                {
                    // A principal without an e-mail is resolved on the first place's server to
                    // find one. A principal still without an address is skipped and not counted as
                    // a failure.
                    var to = !string.IsNullOrEmpty(principal.Email) ? principal.Email : places[0].Web.Server.ResolvePrincipal(NameOf(principal), IsGroup(principal))?.Email;
                    // The subject names all places. A send that returns true moves on; false is
                    // logged and fails the call.
                    if (string.IsNullOrEmpty(to) || mail.SendEmail($"You have been invited to {string.Join(", ", places.Select(p => p.Name))}", body, SKConstant.cyrenexMigratorAlias, to))
                        continue;
                    Logger?.LogInfoMessage($"GrantPermission: the invitation to '{principal.Name}' ({to}) was not sent.");
                    success = false;
                }
            }
            return success;
        }

        /// <summary>A web that inherits stops inheriting, keeping what it inherited, before it is given its own permissions.</summary>
        private bool GrantOnWeb(SPWeb web, List<SMPrincipal> principals, List<SMPermissionLevel> levels, bool skipMissingLevels)
        {
            // Groups chosen instead of levels: the people join them (and get what the groups hold).
            var groups = (levels ?? new List<SMPermissionLevel>()).Where(IsGroupChoice).ToList();
            if (groups.Count > 0)
                return AddToGroups(web, principals, groups) & (groups.Count == levels.Count || GrantOnWeb(web, principals, levels.Except(groups).ToList(), skipMissingLevels));
            bool success = true;
            var names = LevelNames(levels);
            web.BreakRoleInheritance(true);
            foreach (var principal in principals ?? new List<SMPrincipal>())
            {
                // EnsurePrincipal is given the first non-empty login name, e-mail or name, and a
                // principal with none of these makes NameOf throw out of this method.
                var found = web.Server.EnsurePrincipal(NameOf(principal), IsGroup(principal));
                foreach (var level in names)
                {
                    // With skipMissingLevels, a level the web does not define (case ignored) is
                    // skipped silently. Without it, the add is attempted and any failure is
                    // logged.
                    if (skipMissingLevels && !web.RoleDefinitions.Contains(level, StringComparer.OrdinalIgnoreCase))
                        continue;
                    try
                    {
                        web.AddRoleAssignment(found, level);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger?.LogException(ex, $"GrantPermission: '{principal.Name}' on {web.Url}: ");
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>A list that inherits stops inheriting, keeping what it inherited, before it is given its own permissions.</summary>
        private bool GrantOnList(SPList list, List<SMPrincipal> principals, List<SMPermissionLevel> levels)
        {
            bool success = true;
            list.BreakRoleInheritance(true);
            foreach (var principal in principals ?? new List<SMPrincipal>())
            {
                var found = list.Web.Server.EnsurePrincipal(NameOf(principal), IsGroup(principal));
                // Every name from LevelNames is added, with Read as the default, and there is no
                // check that the level exists on the list.
                foreach (var level in LevelNames(levels))
                {
                    try
                    {
                        list.AddRoleAssignment(found, level);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger?.LogException(ex, $"GrantPermission: '{principal.Name}' on '{list.Title}': ");
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>A report row's place: the list (its title and URL) in its web, else the web.</summary>
        private static SMResource ReportResource(SPWeb web, SPList list)
        {
            // A list's URL is the server's base URL followed by its root folder URL.
            return new SMResource { Title = list?.Title ?? web.Title, Url = list != null ? web.Server.BaseUrl + list.RootFolderUrl : web.Url, SiteUrl = web.Url };
        }

        /// <summary>The list a list or library resource names: by its id, else by its (server- or web-relative) URL; null for other resources.</summary>
        private static SPList ListFor(SPWeb web, Resource resource)
        {
            if (resource == null || (resource.NodeType != SharePointSiteObject.List && resource.NodeType != SharePointSiteObject.Library))
                return null;
            // An ID that parses as a Guid takes priority, and ListOf then throws for an unknown
            // list. Otherwise the URL is matched either as given or joined to the web's
            // server-relative URL.
            if (Guid.TryParse(resource.ID, out var listId))
                return ListOf(web, listId);
            lock (web.Server.SyncRoot)
                return web.Lists.FirstOrDefault(l => string.Equals(l.RootFolderUrl, resource.Url, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(l.RootFolderUrl, SPWeb.Combine(web.ServerRelativeUrl, resource.Url), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The web's list listId; null when listId is null.</summary>
        private static SPList ListOf(SPWeb web, Guid? listId)
        {
            if (!listId.HasValue)
                return null;
            // An unknown id throws rather than returning null, so callers fall back to the web
            // only when no id was given at all.
            return web.GetListById(listId.Value) ?? throw new InvalidOperationException($"The list {listId} is not in {web.Url}.");
        }

        private bool GrantOnItem(SPListItem item, List<SMPrincipal> principals, List<SMPermissionLevel> levels)
        {
            bool success = true;
            // An item stops inheriting only while it still inherits, and the call passes no copy
            // argument.
            if (!item.HasUniqueRoleAssignments)
                item.BreakRoleInheritance();
            foreach (var principal in principals ?? new List<SMPrincipal>())
            {
                var found = item.List.Web.Server.EnsurePrincipal(NameOf(principal), IsGroup(principal));
                foreach (var level in LevelNames(levels))
                {
                    try
                    {
                        item.AddRoleAssignment(found, level);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger?.LogException(ex, $"GrantPermission: '{principal.Name}' on '{item.Name}': ");
                        success = false;
                    }
                }
            }
            return success;
        }

        private bool RemoveMembers(SPWeb web, List<SMUser> users, SMGroup group)
        {
            try
            {
                var found = FindGroup(web, group);
                lock (web.Server.SyncRoot)
                {
                    // Each user is resolved with Find for every member compared. A user that does
                    // not resolve gives null and removes no one.
                    foreach (var user in users ?? new List<SMUser>())
                        found.Members.RemoveAll(m => m == Find(web, user));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a group that cannot be found, is logged and answers
                // false.
                Logger?.LogException(ex, $"DeleteGroupUsers: '{group?.Name}': ");
                return false;
            }
        }

        /// <summary>The webs at the URLs, each once, with every web below them when includeSubSites.</summary>
        private List<SPWeb> Expand(Connection connection, IEnumerable<string> siteUrls, bool includeSubSites)
        {
            var webs = new List<SPWeb>();
            // Empty URLs are skipped, and each web appears once, in the order it is first reached.
            foreach (var url in siteUrls.Where(u => !string.IsNullOrEmpty(u)))
            {
                var web = Web(connection, url);
                if (!webs.Contains(web))
                    webs.Add(web);
                if (includeSubSites)
                    lock (web.Server.SyncRoot)
                        webs.AddRange(web.Server.Webs.Where(w => w != web && (web.ServerRelativeUrl == "/" || w.ServerRelativeUrl.StartsWith(web.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)) && !webs.Contains(w)));
            }
            return webs;
        }

        /// <summary>A grant choice that names a SharePoint group (see GetSharingSettings) rather than a level.</summary>
        private static bool IsGroupChoice(SMPermissionLevel level)
        {
            // True when the choice is tagged as a group, or when its ID starts with GroupPrefix,
            // compared with case ignored.
            return level.SPSiteObject == SharePointSiteObject.GROUP || (level.ID != null && level.ID.StartsWith(GroupPrefix, StringComparison.OrdinalIgnoreCase));
        }

        private bool AddToGroups(SPWeb web, List<SMPrincipal> principals, List<SMPermissionLevel> groups)
        {
            bool success = true;
            foreach (var choice in groups)
            {
                // The id is the text after GroupPrefix, or the whole ID without the prefix. When
                // it does not parse, id stays 0 and the group is found by its title instead.
                int.TryParse(choice.ID?.StartsWith(GroupPrefix, StringComparison.OrdinalIgnoreCase) == true ? choice.ID.Substring(GroupPrefix.Length) : choice.ID, out int id);
                SPPrincipal group;
                lock (web.Server.SyncRoot)
                    group = web.Server.Principals.FirstOrDefault(p => p.IsGroup && (id > 0 ? p.Id == id : string.Equals(p.Title, choice.Name, StringComparison.OrdinalIgnoreCase)));
                if (group == null)
                {
                    Logger?.LogInfoMessage($"GrantPermission: the group '{choice.Name}' is not on {web.Url}.");
                    success = false;
                    continue;
                }
                foreach (var principal in principals ?? new List<SMPrincipal>())
                {
                    // Each person is ensured on the server and added once. Nested groups are
                    // allowed when the principal is a group.
                    var found = web.Server.EnsurePrincipal(NameOf(principal), IsGroup(principal));
                    lock (web.Server.SyncRoot)
                        if (!group.Members.Contains(found))
                            group.Members.Add(found);
                }
            }
            return success;
        }

        private static List<string> LevelNames(List<SMPermissionLevel> levels)
        {
            var names = (levels ?? new List<SMPermissionLevel>()).Select(l => l.Name).Where(n => !string.IsNullOrEmpty(n)).ToList();
            // Empty names are dropped, and with none left the grant uses DefaultPermissionLevel.
            return names.Count > 0 ? names : new List<string> { DefaultPermissionLevel };
        }

        private static List<SMPermissionLevel> Levels(SPWeb web)
        {
            lock (web.Server.SyncRoot)
            {
                // Hidden levels are left out. Each level's ID and Name are both its name, and Read
                // is flagged as the default.
                return web.RoleDefinitions.Where(r => !HiddenLevels.Contains(r, StringComparer.OrdinalIgnoreCase)).Select(r => new SMPermissionLevel
                {
                    ID = r,
                    Name = r,
                    IsDefaultPermission = r.Equals(DefaultPermissionLevel, StringComparison.OrdinalIgnoreCase),
                    SPSiteObject = SharePointSiteObject.Site,
                    SiteUrl = web.Url
                }).ToList();
            }
        }

        private static bool IsGroup(SMPrincipal principal)
        {
            // True for a group model or for any of the three group principal types.
            return principal is SMGroup || principal.PrincipalType == PrincipalType.Group || principal.PrincipalType == PrincipalType.SPGroup
                   || principal.PrincipalType == PrincipalType.SecurityGroup;
        }

        private static string NameOf(SMPrincipal principal)
        {
            // The first non-empty of login name, e-mail and name. A principal with none of them
            // throws.
            return new[] { principal.LoginName, principal.Email, principal.Name }.FirstOrDefault(n => !string.IsNullOrEmpty(n))
                   ?? throw new InvalidOperationException("The user or group has no name.");
        }

        private static SPPrincipal Find(SPWeb web, SMPrincipal principal)
        {
            if (principal == null)
                return null;
            bool isGroup = IsGroup(principal);
            // Tries each non-empty name in turn and stops at the first one that resolves, so a
            // login name that matches wins over the e-mail.
            return new[] { principal.LoginName, principal.Email, principal.Name }.Where(n => !string.IsNullOrEmpty(n))
                       .Select(n => web.Server.ResolvePrincipal(n, isGroup)).FirstOrDefault(p => p != null);
        }

        private static SPPrincipal FindGroup(SPWeb web, SMGroup group)
        {
            SPPrincipal found;
            lock (web.Server.SyncRoot)
                found = group.Id > 0 ? web.Server.Principals.FirstOrDefault(p => p.IsGroup && p.Id == group.Id) : null;
            return found ?? Find(web, group) ?? throw new InvalidOperationException($"The group '{group.Name}' does not exist.");
        }

        private static SMPrincipal ToModel(SPPrincipal principal)
        {
            if (principal.IsGroup)
                return new SMGroup { Id = principal.Id, Name = principal.Title, Title = principal.Title, LoginName = principal.LoginName, PrincipalType = PrincipalType.Group, Description = principal.Description };
            return new SMUser
            {
                Id = principal.Id,
                Name = principal.Title,
                Title = principal.Title,
                LoginName = principal.LoginName,
                Email = principal.Email,
                PrincipalType = PrincipalType.User,
                IsExternal = principal.LoginName != null && principal.LoginName.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0
            };
        }

        /// <summary>
        /// The group with what the current user may do with it: its owner and the site's full
        /// controllers manage it; members may edit it when it allows them, and see it unless only
        /// members may.
        /// </summary>
        private static SMGroup ToGroup(SPWeb web, SPPrincipal group, bool withUsers)
        {
            var model = (SMGroup)ToModel(group);
            var me = web.Server.CurrentUser;
            lock (web.Server.SyncRoot)
            {
                // The current user owns the group either directly or as a member of an owning
                // group. Full control counts only through a "Full Control" role on the web, held
                // directly or through a group.
                bool isOwner = group.Owner == me || (group.Owner != null && group.Owner.IsGroup && group.Owner.Members.Contains(me));
                bool isFullControl = web.EffectiveRoleAssignments.Any(a => (a.Principal == me || (a.Principal.IsGroup && a.Principal.Members.Contains(me)))
                                                                           && a.Roles.Contains("Full Control", StringComparer.OrdinalIgnoreCase));
                bool isMember = group.Members.Contains(me);
                model.SiteCollectionUrl = web.Url;
                model.OwnerTitle = group.Owner?.Title;
                model.OnlyAllowMembersViewMembership = group.OnlyAllowMembersViewMembership;
                model.AllowMembersEditMembership = group.AllowMembersEditMembership;
                model.AllowRequestToJoinLeave = group.AllowRequestToJoinLeave;
                model.AutoAcceptRequestToJoinLeave = group.AutoAcceptRequestToJoinLeave;
                model.RequestToJoinLeaveEmailSetting = group.RequestToJoinLeaveEmailSetting;
                model.CanCurrentUserManageGroup = isOwner || isFullControl;
                // Managers may always edit membership, and members may too when the group allows
                // it.
                model.CanCurrentUserEditMembership = model.CanCurrentUserManageGroup || (isMember && group.AllowMembersEditMembership);
                // Visible to managers and members, and to everyone when membership view is not
                // restricted to members.
                model.CanCurrentUserViewMembership = model.CanCurrentUserManageGroup || isMember || !group.OnlyAllowMembersViewMembership;
                model.Users = withUsers ? group.Members.Select(m => (SMUser)ToModel(m)).ToList() : new List<SMUser>();
            }
            return model;
        }

        private static SKMRoleAssignment ToModel(SPWeb web, SPRoleAssignment assignment, SPList list)
        {
            return new SKMRoleAssignment
            {
                ObjectUrl = list?.RootFolderUrl ?? web.ServerRelativeUrl,
                PrincipalName = assignment.Principal.Title,
                IsGroup = assignment.Principal.IsGroup,
                RoleDefinitions = assignment.Roles.ToList(),
                Member = ToModel(assignment.Principal),
                RoleDefs = string.Join(", ", assignment.Roles),
                SiteUrl = web.Url,
                WebTitle = web.Title,
                ListTitle = list?.Title,
                ListUrl = list?.RootFolderUrl,
                Scope = list != null && list.HasUniqueRoleAssignments ? web.Server.BaseUrl + list.RootFolderUrl
                    : web.HasUniqueRoleAssignments ? web.Url : web.FirstUniqueAncestor.Url,
                SPSiteObject = list == null ? SharePointSiteObject.Web : list.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                HasUniqueRoleAssignments = list?.HasUniqueRoleAssignments ?? web.HasUniqueRoleAssignments
            };
        }
    }
}

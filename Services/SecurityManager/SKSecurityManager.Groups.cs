/*
 * Serves the grant-permissions dialog and group administration against the SharePointHost object
 * model. The two GetSharingSettings overloads reduce their resources to site URLs and share one
 * builder. CreateGroup, UpdateGroup and DeleteGroups change principals under the server's
 * SyncRoot, and the first two copy the group settings through Apply. AddPermissionLevel adds a
 * role definition name to a web. IDs handed to the dialog carry GroupPrefix or RolePrefix, so a
 * chosen group and a chosen level stay distinct even when their raw IDs could coincide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>
    /// What the grant permissions dialog offers (each site's groups and levels, with its sharing
    /// rules), creating, changing and deleting groups, and making new permission levels.
    /// </summary>
    public partial class SKSecurityManager
    {
        /// <summary>The prefixes of a grant choice's ID: a group to add people to, or a level to give them.</summary>
        public const string GroupPrefix = "group:", RolePrefix = "role:";

        /// <summary>
        /// Uses SiteUrl only; a resource without one is dropped by the builder's empty-URL filter.
        /// </summary>
        public Task<List<SharingSetting>> GetSharingSettings(Connection connection, List<Resource> resources, bool includeGroups, bool includePermissions)
        {
            return Task.FromResult(SharingSettings(connection, (resources ?? new List<Resource>()).Select(r => r.SiteUrl), includeGroups, includePermissions));
        }

        public Task<List<SharingSetting>> GetSharingSettings(Connection connection, List<SMResource> resources, bool includeGroups, bool includePermissions)
        {
            // Falls back to Url when SiteUrl is empty, so an item-level resource still yields its
            // site's setting.
            return Task.FromResult(SharingSettings(connection, (resources ?? new List<SMResource>()).Select(r => string.IsNullOrEmpty(r.SiteUrl) ? r.Url : r.SiteUrl), includeGroups, includePermissions));
        }

        /// <summary>
        /// One setting a site (each once). A site lists the groups that hold permissions on it
        /// (its own or inherited); only a user who may share it sees its levels and groups to choose from.
        /// </summary>
        private List<SharingSetting> SharingSettings(Connection connection, IEnumerable<string> siteUrls, bool includeGroups, bool includePermissions)
        {
            var result = new List<SharingSetting>();
            // Empty URLs are skipped, and duplicates differing only in case produce a single
            // setting.
            foreach (var url in siteUrls.Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var web = Web(connection, url);
                var site = SiteCollectionOf(web);
                var user = web.Server.CurrentUser;
                var setting = new SharingSetting { SiteUrl = web.Url };
                // Ownership, sharing capability and group reads share one lock; the levels below
                // are read after it is released.
                lock (web.Server.SyncRoot)
                {
                    // Ownership alone decides PermissionsVisible. CanShare is also true when the
                    // web lets members share.
                    bool isOwner = IsOwner(web, user);
                    setting.CanShare = isOwner || web.MembersCanShare;
                    setting.PermissionsVisible = isOwner;
                    // Email addresses are allowed only for the two external sharing capabilities;
                    // every other capability leaves the flag false.
                    var capability = Parse<SharingCapabilities>(site.Sharing.SharingCapability);
                    setting.AllowEmailAddresses = capability == SharingCapabilities.ExternalUserSharingOnly || capability == SharingCapabilities.ExternalUserAndGuestSharing;
                    setting.DefaultGroupName = web.AssociatedMemberGroup?.Title;
                    // Groups come from effective assignments, so inherited permissions count.
                    // Distinct collapses a group that holds several levels into one entry. Its ID
                    // gets the group prefix, so group 7 becomes group:7.
                    if (includeGroups)
                        setting.GroupPermissions = web.EffectiveRoleAssignments.Where(a => a.Principal.IsGroup).Select(a => a.Principal).Distinct()
                            .Select(g => new SMPermissionLevel { ID = GroupPrefix + g.Id, Name = g.Title, Description = g.Description, SPSiteObject = SharePointSiteObject.GROUP, SiteUrl = web.Url })
                            .ToList();
                }
                // Each level's ID gets the role prefix in place, so an ID Edit becomes role:Edit.
                if (includePermissions)
                    setting.PermissionLevelPermissions = Levels(web).Select(l => { l.ID = RolePrefix + l.ID; return l; }).ToList();
                result.Add(setting);
            }
            return result;
        }

        /// <summary>The user is in the site's owners group or holds Full Control on it.</summary>
        private static bool IsOwner(SPWeb web, SPPrincipal user)
        {
            // Membership in the owners group settles the question. Otherwise the user needs Full
            // Control, held directly or through a group whose direct members include them; nested
            // groups are not looked through.
            if (web.AssociatedOwnerGroup != null && web.AssociatedOwnerGroup.Members.Contains(user))
                return true;
            return web.EffectiveRoleAssignments.Any(a => a.Roles.Contains("Full Control", StringComparer.OrdinalIgnoreCase)
                                                         && (a.Principal == user || (a.Principal.IsGroup && a.Principal.Members.Contains(user))));
        }

        /// <summary>
        /// Makes the group (the current user owns it unless an owner is named) and gives it the
        /// levels on the web at siteUrl; a name already taken fails with an SMException.
        /// </summary>
        public Task<SMGroup> CreateGroup(Connection connection, string siteUrl, SMGroup group, List<SMPermissionLevel> levels)
        {
            var web = Web(connection, siteUrl);
            SPPrincipal created;
            lock (web.Server.SyncRoot)
            {
                // The existence check and the add run under one lock, so another caller holding
                // the lock cannot add the same name in between. The lookup is by group only, so an
                // existing user with that name does not block the create.
                if (web.Server.ResolvePrincipal(group.Name, true) != null)
                    throw new SMException($"The group '{group.Name}' already exists on {web.Url}.", true, true);
                created = web.Server.AddGroup(group.Name);
                Apply(web, created, group);
            }
            // Blank level names are ignored. With none left, the web's inheritance is not touched
            // at all.
            var names = (levels ?? new List<SMPermissionLevel>()).Select(l => l.Name).Where(n => !string.IsNullOrEmpty(n)).ToList();
            if (names.Count > 0)
            {
                // Assignments are added only once the web holds unique ones; a web that already
                // does is left as it is.
                if (!web.HasUniqueRoleAssignments)
                    web.BreakRoleInheritance(true);
                foreach (var level in names)
                    web.AddRoleAssignment(created, level);
            }
            return Task.FromResult(ToGroup(web, created, false));
        }

        /// <summary>Saves the group's name, description, owner and membership settings.</summary>
        public Task<bool> UpdateGroup(Connection connection, string siteUrl, SMGroup group)
        {
            var web = Web(connection, siteUrl);
            try
            {
                // Any exception from finding or applying is logged and reported as false instead
                // of being thrown.
                var found = FindGroup(web, group);
                lock (web.Server.SyncRoot)
                {
                    // An empty name keeps the current title; the other settings are applied
                    // regardless.
                    if (!string.IsNullOrEmpty(group.Name))
                        found.Title = group.Name;
                    Apply(web, found, group);
                }
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Logger?.LogException(ex, $"UpdateGroup: '{group?.Name}': ");
                return Task.FromResult(false);
            }
        }

        /// <summary>Deletes the groups (their permissions go with them).</summary>
        public Task<bool> DeleteGroups(Connection connection, string siteUrl, List<SMGroup> groups)
        {
            var web = Web(connection, siteUrl);
            // One failing group does not stop the rest; the result is false if any single delete
            // failed.
            bool success = true;
            foreach (var group in groups ?? new List<SMGroup>())
            {
                try
                {
                    var found = FindGroup(web, group);
                    lock (web.Server.SyncRoot)
                    {
                        // The group's assignments are removed from every web on the server before
                        // the principal itself, so no web keeps an assignment that points at the
                        // deleted group.
                        foreach (var w in web.Server.Webs)
                            w.RoleAssignments.RemoveAll(a => a.Principal == found);
                        web.Server.Principals.Remove(found);
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException(ex, $"DeleteGroups: '{group?.Name}': ");
                    success = false;
                }
            }
            return Task.FromResult(success);
        }

        private static void Apply(SPWeb web, SPPrincipal found, SMGroup group)
        {
            // Every setting is copied unconditionally, so a null description clears the existing
            // one.
            found.Description = group.Description;
            // No owner means the signed-in user owns the group. A named owner is resolved through
            // EnsurePrincipal, as a group or a user according to IsGroup.
            found.Owner = group.Owner == null ? web.Server.CurrentUser : web.Server.EnsurePrincipal(NameOf(group.Owner), IsGroup(group.Owner));
            found.OnlyAllowMembersViewMembership = group.OnlyAllowMembersViewMembership;
            found.AllowMembersEditMembership = group.AllowMembersEditMembership;
            found.AllowRequestToJoinLeave = group.AllowRequestToJoinLeave;
            found.AutoAcceptRequestToJoinLeave = group.AutoAcceptRequestToJoinLeave;
            found.RequestToJoinLeaveEmailSetting = group.RequestToJoinLeaveEmailSetting;
        }

        /// <summary>SharePoint's base permissions, by the group it lists them under.</summary>
        private static readonly string[][] BasePermissions =
        {
            new[] { "ManageLists", "Manage Lists", "Create and delete lists, add or remove columns in a list, and add or remove public views of a list.", "List" },
            new[] { "CancelCheckout", "Override List Behaviors", "Discard or check in a document which is checked out to another user.", "List" },
            new[] { "AddListItems", "Add Items", "Add items to lists and add documents to document libraries.", "List" },
            new[] { "EditListItems", "Edit Items", "Edit items in lists, edit documents in document libraries.", "List" },
            new[] { "DeleteListItems", "Delete Items", "Delete items from a list and documents from a document library.", "List" },
            new[] { "ViewListItems", "View Items", "View items in lists and documents in document libraries.", "List" },
            new[] { "ApproveItems", "Approve Items", "Approve a minor version of a list item or document.", "List" },
            new[] { "OpenItems", "Open Items", "View the source of documents with server-side file handlers.", "List" },
            new[] { "ViewVersions", "View Versions", "View past versions of a list item or document.", "List" },
            new[] { "DeleteVersions", "Delete Versions", "Delete past versions of a list item or document.", "List" },
            new[] { "CreateAlerts", "Create Alerts", "Create alerts.", "List" },
            new[] { "ManagePermissions", "Manage Permissions", "Create and change permission levels on the website and assign permissions to users and groups.", "Site" },
            new[] { "ManageWeb", "Manage Web Site", "Grants the ability to perform all administration tasks for the website.", "Site" },
            new[] { "AddAndCustomizePages", "Add and Customize Pages", "Add, change, or delete HTML pages or Web Part pages.", "Site" },
            new[] { "CreateSSCSite", "Create Subsites", "Create subsites such as team sites.", "Site" },
            new[] { "CreateGroups", "Create Groups", "Create a group of users that can be used anywhere within the site collection.", "Site" },
            new[] { "BrowseUserInfo", "Browse User Information", "View information about users of the website.", "Site" },
            new[] { "ViewPages", "View Pages", "View pages in a website.", "Site" },
            new[] { "Open", "Open", "Allows users to open a website, list, or folder.", "Site" },
            new[] { "EditMyUserInfo", "Edit Personal User Information", "Allows a user to change his or her own user information.", "Site" },
            new[] { "ManagePersonalViews", "Manage Personal Views", "Create, change, and delete personal views of lists.", "Personal" },
            new[] { "AddDelPrivateWebParts", "Add/Remove Personal Web Parts", "Add or remove personal Web Parts on a Web Part Page.", "Personal" },
            new[] { "UpdatePersonalWebParts", "Update Personal Web Parts", "Update Web Parts to display personalized information.", "Personal" }
        };

        /// <summary>
        /// Builds a fresh list on each call from the table's four columns, in order: key, display
        /// name, description and category.
        /// </summary>
        public Task<List<SKBasePermissionInfo>> GetBasePermissions()
        {
            return Task.FromResult(BasePermissions.Select(p => new SKBasePermissionInfo { Key = p[0], Name = p[1], Description = p[2], Category = p[3] }).ToList());
        }

        /// <summary>
        /// Adds the level (made of the base permissions) to the web at siteUrl; a name the web
        /// already has fails with an SMException.
        /// </summary>
        public Task<SMPermissionLevel> AddPermissionLevel(Connection connection, string siteUrl, SMPermissionLevel level, List<SKBasePermissionInfo> permissions)
        {
            var web = Web(connection, siteUrl);
            lock (web.Server.SyncRoot)
            {
                // Names compare case-insensitively, so Editors clashes with editors.
                if (web.RoleDefinitions.Contains(level.Name, StringComparer.OrdinalIgnoreCase))
                    throw new SMException($"The permission level '{level.Name}' already exists on {web.Url}.", true, true);
                web.RoleDefinitions.Add(level.Name);
            }
            // The returned level uses its name as ID, with no role prefix, and is tagged as a Site
            // object.
            return Task.FromResult(new SMPermissionLevel { ID = level.Name, Name = level.Name, Description = level.Description, SPSiteObject = SharePointSiteObject.Site, SiteUrl = web.Url });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Requests;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.SecurityManager
{
    /// <summary>
    /// The Security Manager's work on a SharePoint site: its tree (webs, lists), its permissions
    /// (read, grant, remove, check), its permission levels, its groups and their members, its
    /// default groups and its sharing setting. siteUrl is a web's URL; the server is the one at it.
    /// </summary>
    public interface ISecurityManager : IDisposable
    {
        Task<bool> WebHasUniqueRoleAssignments(Connection connection, string siteUrl);

        /// <summary>The web at siteUrl, filled into resource (its title, URL and whether it has its own permissions).</summary>
        Task<Resource> FillCurrentWeb(Connection connection, string siteUrl, Resource resource);

        /// <summary>The webs directly below the web at siteUrl.</summary>
        Task<List<SKWeb>> GetWebs(Connection connection, string siteUrl);

        Task<List<SKListBase>> GetLists(Connection connection, string siteUrl);

        /// <summary>
        /// The web at siteUrl (or its list listId) stops inheriting its parent's permissions;
        /// copyRoleAssignments keeps the inherited ones as its own.
        /// </summary>
        Task<bool> BreakRoleInheritance(Connection connection, string siteUrl, bool copyRoleAssignments, Guid? listId = null);

        /// <summary>
        /// The web at siteUrl (or its list listId) drops its own permissions and inherits its
        /// parent's again (a site collection's root has no parent: false).
        /// </summary>
        Task<bool> ResetRoleInheritance(Connection connection, string siteUrl, Guid? listId = null);

        /// <summary>
        /// The permissions in force on the parent of the web at siteUrl (empty for a site
        /// collection's root), or, for its list listId, on that web.
        /// </summary>
        Task<List<SKMRoleAssignment>> GetParentRoleAssignments(Connection connection, string siteUrl, Guid? listId = null);

        /// <summary>The permissions in force on the web (listId null) or on one of its lists.</summary>
        Task<List<SKMRoleAssignment>> GetRoleAssignments(Connection connection, string siteUrl, Guid? listId);

        Task<List<SMPermissionLevel>> GetPermissionLevels(Connection connection, string siteUrl);

        /// <summary>The permission levels of each resource's site, keyed by the site's title.</summary>
        Task<Dictionary<string, List<SMPermissionLevel>>> GetPermissionsLevelsAsDictionary(Connection connection, List<SMResource> resources);

        /// <summary>
        /// Gives the principals the levels on the web at siteUrl, or on listOrItem when it is a
        /// list or a list item of that web. The site's default level is given when levels is empty.
        /// options.CanIncludeLists adds the web's lists with their own permissions, CanIncludeItems the
        /// items with their own permissions; CanSendEmail mails each person EmailContent (an invitation).
        /// </summary>
        Task<bool> GrantPermission(Connection connection, string siteUrl, List<SMPrincipal> principals, List<SMPermissionLevel> levels,
            bool isPropagationAcknowledged, SMOptions options, Resource listOrItem);

        /// <summary>Grants on each resource's web (and, with options.CanIncludeSubSites, the webs below it), with the options as GrantPermission.</summary>
        Task<bool> GrantPermissions(Connection connection, List<Resource> resources, List<SMPrincipal> principals, bool isPermissionChecked,
            List<SMPermissionLevel> levels, SMOptions options);

        /// <summary>Grants on each resource: a list (SPSiteObject List or Library, its web SiteUrl) or a web.</summary>
        Task<bool> GrantPermissions(Connection connection, List<SMResource> resources, List<SMPrincipal> principals, bool isPermissionChecked,
            List<SMPermissionLevel> levels, SMOptions options);

        /// <summary>
        /// Takes the assignments away from the web at siteUrl (from its list where an assignment
        /// was read on one, ListUrl), breaking its inheritance first when it has none of its own.
        /// </summary>
        Task<bool> RemoveRoleAssignments(Connection connection, string siteUrl, List<SKMRoleAssignment> roleAssignments, bool copyRoleAssignments);

        /// <summary>
        /// Takes the levels (or every level, removeAll) of the principals away on each resource's web and, as the
        /// options' boxes ask, on its lists and items with their own permissions; a list or library resource
        /// (SPSiteObject) loses them itself and, with CanIncludeItems, on its items with their own permissions.
        /// </summary>
        Task<bool> RemovePermissions(Connection connection, List<SMResource> resources, List<SMPrincipal> principals, List<SMPermissionLevel> levels,
            bool removeAll, SMOptions options);

        /// <summary>What each principal may do on the resource: directly, or through the groups the user is in.</summary>
        Task<List<SKMRoleAssignment>> StartCheckPermissions(Connection connection, List<SMPrincipal> principals, Resource resource);

        Task<List<SMGroup>> GetGroups(Connection connection, string siteUrl);

        Task<List<SMUser>> GetGroupUsers(Connection connection, SMGroup group, string siteCollectionUrl);

        Task<bool> AddUsersToGroups(Connection connection, List<SMUser> users, List<SMGroup> groups);

        Task<bool> DeleteUsersFromGroups(Connection connection, List<SMUser> users, List<SMGroup> groups);

        Task<bool> DeleteGroupUsers(Connection connection, string siteUrl, List<SMUser> users, SMGroup group);

        Task<SMGroup> GetCurrentUserPermissionsOnGroup(Connection connection, string siteUrl, SMGroup group);

        /// <summary>As GetCurrentUserPermissionsOnGroup, with the group's users filled in.</summary>
        Task<SMGroup> GetCurrentUserPermissionsOnGroupAndUsers(Connection connection, string siteUrl, SMGroup group);

        Task<SKAssociatedGroups> GetDefaultGroups(Connection connection, string siteUrl);

        Task<SMUser> GetCurrentUser(Connection connection, string siteUrl);

        /// <summary>Makes the groups the site's owners, members and visitors (creating those marked as new) and sets their users.</summary>
        Task<bool> SetupDefaultGroups(Connection connection, Resource site, SKAssociatedGroups groups);

        /// <summary>The web applications of the farm at siteUrl (a Central Administration connection's tree roots).</summary>
        Task<List<SKWebApplication>> GetWebAppList(Connection connection, string siteUrl);

        /// <summary>The URLs of the site collections of a web application.</summary>
        Task<List<string>> GetSiteCollectionList(Connection connection, Resource webApplication);

        /// <summary>The root web of the site collection at siteCollectionUrl, in the web application webApplicationId; null when there is none.</summary>
        Task<SKWeb> GetSiteCollection(Connection connection, string webApplicationId, string siteCollectionUrl);

        /// <summary>The site collections of an online tenant (its root site first), as tree nodes.</summary>
        Task<List<Resource>> GetOnlineSiteCollection(Connection connection, string siteUrl);

        /// <summary>The OneDrive sites (personal site collections) of the tenant, as tree nodes.</summary>
        Task<List<Resource>> GetOneDriveResources(Connection connection, string siteUrl);

        /// <summary>Whether members may share the site; null when the site is not found.</summary>
        Task<bool?> HasMembersCanShare(Connection connection, string siteUrl);

        /// <summary>The tenant's sharing settings (of the server at siteUrl).</summary>
        Task<TenantSharingSettings> GetTenantSharingSettings(Connection connection, string siteUrl);

        /// <summary>The sharing settings of the site collection the web at siteUrl belongs to.</summary>
        Task<SiteCollSharingSettings> GetSiteSharingProperties(Connection connection, string siteUrl);

        /// <summary>Saves the site collections' sharing settings (members' sharing too, with updateMembersCanShare); false when one is refused.</summary>
        Task<bool> UpdateSiteCollsSharingSettings(Connection connection, List<SiteCollSharingSettings> settings, bool updateMembersCanShare);

        /// <summary>The sharing links of the web's files and folders.</summary>
        Task<List<SharingLinkInformation>> GetShareLinks(Connection connection, string siteUrl);

        /// <summary>Changes a sharing link; the link as it now stands, null when it failed.</summary>
        Task<SharingLinkInformation> ShareLink(Connection connection, ShareLinkRequest request);

        Task<bool> DeleteShareLinks(Connection connection, List<SharingLinkInformation> links);

        /// <summary>The guests who have access to the web.</summary>
        Task<List<SMUser>> GetExternalUsers(Connection connection, string siteUrl);

        /// <summary>The users with access to the web whose accounts are gone from the directory.</summary>
        Task<List<SMUser>> GetDeadAccounts(Connection connection, string siteUrl);

        /// <summary>Takes the users' access to the web and the webs below it away.</summary>
        Task<bool> RemoveUsersFromSite(Connection connection, string siteUrl, List<SMUser> users);

        /// <summary>Makes the users administrators of the site collection of the web at siteUrl.</summary>
        Task<bool> AddSiteCollectionAdmins(Connection connection, string siteUrl, List<SMUser> users);

        Task<List<SMAccessRequest>> GetAccessRequests(Connection connection, string siteUrl);

        /// <summary>Gives the requesters of the pending requests the levels they asked for.</summary>
        Task<bool> ApproveAccessRequests(Connection connection, string siteUrl, List<SMAccessRequest> requests);

        Task<bool> DeclineAccessRequests(Connection connection, string siteUrl, List<SMAccessRequest> requests);

        /// <summary>
        /// Each site's groups (includeGroups) and permission levels (includePermissions) that a grant
        /// may give, with whether the current user may share it and whether people outside may be invited.
        /// </summary>
        Task<List<SharingSetting>> GetSharingSettings(Connection connection, List<Resource> resources, bool includeGroups, bool includePermissions);

        Task<List<SharingSetting>> GetSharingSettings(Connection connection, List<SMResource> resources, bool includeGroups, bool includePermissions);

        /// <summary>Creates the group on the web at siteUrl and gives it the levels there.</summary>
        Task<SMGroup> CreateGroup(Connection connection, string siteUrl, SMGroup group, List<SMPermissionLevel> levels);

        /// <summary>Saves a group's name, description, owner and membership settings.</summary>
        Task<bool> UpdateGroup(Connection connection, string siteUrl, SMGroup group);

        Task<bool> DeleteGroups(Connection connection, string siteUrl, List<SMGroup> groups);

        /// <summary>SharePoint's base permissions, which a permission level is made of.</summary>
        Task<List<SKBasePermissionInfo>> GetBasePermissions();

        /// <summary>Adds a permission level, made of the base permissions, to the web at siteUrl.</summary>
        Task<SMPermissionLevel> AddPermissionLevel(Connection connection, string siteUrl, SMPermissionLevel level, List<SKBasePermissionInfo> permissions);
    }
}

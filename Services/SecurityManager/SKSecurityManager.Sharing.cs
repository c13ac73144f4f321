/*
 * Reads and changes sharing at tenant and site-collection level, edits and deletes sharing links,
 * lists guests and disabled accounts, strips users from a web tree, and answers access requests.
 * Reads and writes of the server's shared objects are taken under server.SyncRoot. Settings held
 * on the server as strings are turned into enums through Parse, which falls back to the enum's
 * default for text it does not know. The batch methods log a failing entry, carry on with the
 * next, and fold every outcome into one bool. SiteCollectionOf and IsBelow are also used by the
 * main file's grant and listing methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Requests;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>
    /// Sharing (the tenant's and the site collections' settings, sharing links), the people a site
    /// lets in from outside or whose accounts are gone, and requests for access.
    /// </summary>
    public partial class SKSecurityManager
    {
        public Task<TenantSharingSettings> GetTenantSharingSettings(Connection connection, string siteUrl)
        {
            // All sharing settings come from the server object of the web the URL resolves to, so
            // any site URL on that server gives the same tenant values.
            var server = Web(connection, siteUrl).Server;
            lock (server.SyncRoot)
            {
                // Each string setting goes through Parse, so an unknown value becomes that enum's
                // default instead of throwing. The domain lists are passed on as stored.
                var s = server.TenantSharing;
                return Task.FromResult(new TenantSharingSettings
                {
                    SharingCapability = Parse<SharingCapabilities>(s.SharingCapability),
                    SharingDomainRestrictionMode = Parse<SharingDomainRestrictionModes>(s.SharingDomainRestrictionMode),
                    SharingAllowedDomainList = s.SharingAllowedDomainList,
                    SharingBlockedDomainList = s.SharingBlockedDomainList,
                    DefaultSharingLinkType = Parse<SharingLinkType>(s.DefaultSharingLinkType),
                    DefaultLinkPermission = Parse<SharingPermissionType>(s.DefaultLinkPermission)
                });
            }
        }

        /// <summary>The sharing settings of the site collection the web at siteUrl belongs to.</summary>
        public Task<SiteCollSharingSettings> GetSiteSharingProperties(Connection connection, string siteUrl)
        {
            // Sharing settings are held on the site collection's root web, so a sub-site URL reads
            // its collection's settings.
            var site = SiteCollectionOf(Web(connection, siteUrl));
            lock (site.Server.SyncRoot)
            {
                var s = site.Sharing;
                return Task.FromResult(new SiteCollSharingSettings
                {
                    SiteCollection = new SMResource { Title = site.Title, Url = site.Url, SiteUrl = site.Url, SPSiteObject = SharePointSiteObject.SiteCollection },
                    SharingCapability = Parse<SharingCapabilities>(s.SharingCapability),
                    SharingDomainRestrictionMode = Parse<SharingDomainRestrictionModes>(s.SharingDomainRestrictionMode),
                    SharingAllowedDomainList = s.SharingAllowedDomainList,
                    SharingBlockedDomainList = s.SharingBlockedDomainList,
                    DefaultSharingLinkType = Parse<SharingLinkType>(s.DefaultSharingLinkType),
                    DefaultLinkPermission = Parse<SharingPermissionType>(s.DefaultLinkPermission),
                    MembersCanShare = site.MembersCanShare
                });
            }
        }

        /// <summary>
        /// Saves each site collection's settings (and, with updateMembersCanShare, whether members
        /// may share). A site may not allow more than its tenant, and "anyone" links only when it
        /// allows anyone: such a site is left as it was and the answer is false; the others are saved.
        /// </summary>
        public Task<bool> UpdateSiteCollsSharingSettings(Connection connection, List<SiteCollSharingSettings> settings, bool updateMembersCanShare)
        {
            bool success = true;
            // A null list saves nothing and answers true.
            foreach (var setting in settings ?? new List<SiteCollSharingSettings>())
            {
                try
                {
                    // The model's SiteUrl is preferred for finding the web, with Url as the
                    // fallback, and the settings are then written to that web's site collection
                    // root.
                    var site = SiteCollectionOf(Web(connection, setting.SiteCollection?.SiteUrl ?? setting.SiteCollection?.Url));
                    lock (site.Server.SyncRoot)
                    {
                        // The comparison uses the enum's numeric order, so a site asks for too
                        // much when its value is larger than the tenant's. An unparseable tenant
                        // value counts as the enum default.
                        var tenant = Parse<SharingCapabilities>(site.Server.TenantSharing.SharingCapability);
                        if (setting.SharingCapability > tenant)
                            throw new InvalidOperationException($"The tenant does not allow '{setting.SharingCapability}' sharing.");
                        // Both checks run before any field is written, so a refused site keeps all
                        // of its old settings rather than a half-applied mix. The exception is
                        // caught below.
                        if (setting.DefaultSharingLinkType == SharingLinkType.AnonymousAccess && setting.SharingCapability != SharingCapabilities.ExternalUserAndGuestSharing)
                            throw new InvalidOperationException("Links for anyone need sharing with anyone.");
                        var s = site.Sharing;
                        // Values are stored back as enum names, the same text that Parse later
                        // reads back with case ignored.
                        s.SharingCapability = setting.SharingCapability.ToString();
                        s.DefaultSharingLinkType = setting.DefaultSharingLinkType.ToString();
                        s.DefaultLinkPermission = setting.DefaultLinkPermission.ToString();
                        s.SharingDomainRestrictionMode = setting.SharingDomainRestrictionMode.ToString();
                        s.SharingAllowedDomainList = setting.SharingAllowedDomainList;
                        s.SharingBlockedDomainList = setting.SharingBlockedDomainList;
                        // Without updateMembersCanShare, the site's member sharing flag is left as
                        // it was, whatever the model holds.
                        if (updateMembersCanShare)
                            site.MembersCanShare = setting.MembersCanShare;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop goes on with the next site, so one bad
                    // site only turns the answer false.
                    Logger?.LogException(ex, $"UpdateSiteCollsSharingSettings: {setting.SiteCollection?.Url}: ");
                    success = false;
                }
            }
            return Task.FromResult(success);
        }

        /// <summary>The sharing links of the web's files and folders.</summary>
        public Task<List<SharingLinkInformation>> GetShareLinks(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            // ToModel calls CanAddExternal, which reads the site collection's settings, so the
            // whole projection runs under the lock.
            lock (web.Server.SyncRoot)
                return Task.FromResult(web.SharingLinks.Select(l => ToModel(web, l)).ToList());
        }

        /// <summary>
        /// Changes a link as the request says: view or edit (people links only), its expiry and
        /// password (links for anyone only), its members (guests only when the link takes them).
        /// The link as it now stands; null when it is gone or the change is refused.
        /// </summary>
        public Task<SharingLinkInformation> ShareLink(Connection connection, ShareLinkRequest request)
        {
            try
            {
                var info = request.SharingLinkInformation;
                var web = Web(connection, info.Site);
                lock (web.Server.SyncRoot)
                {
                    // Links are matched by ShareId only. The Link URL appears just in the error
                    // text.
                    var link = web.SharingLinks.FirstOrDefault(l => l.ShareId == info.ShareId)
                               ?? throw new InvalidOperationException($"The link '{info.Link}' does not exist.");
                    // Kind is compared as raw text here. Any kind starting with "Anonymous", view
                    // or edit, counts as a link for anyone, while only the exact kind "Direct"
                    // takes the view or edit flag.
                    bool anonymous = link.LinkKind.StartsWith("Anonymous", StringComparison.Ordinal);
                    if (link.LinkKind == "Direct")
                        link.IsEditLink = info.IsEditLink;
                    if (anonymous)
                    {
                        // For links for anyone, the expiry is overwritten with the request's value
                        // on every call. The password changes only with CanUpdatePassword, and the
                        // current user is then recorded as its last editor.
                        link.Expiration = info.Expiration;
                        if (request.CanUpdatePassword)
                        {
                            link.Password = request.Password;
                            link.PasswordLastModifiedBy = web.Server.CurrentUser;
                        }
                    }
                    // Removals run before additions, so a principal that is both removed and added
                    // ends up a member. Removed members are matched by login name or e-mail
                    // through Same.
                    foreach (var removed in request.RemovedPrincipals ?? new List<ObjectSharingInformationUser>())
                        link.Members.RemoveAll(m => Same(m, removed.Principal));
                    foreach (var added in request.AddedPrincipals ?? new List<SMPrincipal>())
                    {
                        // Only SMUser models flagged IsExternal are checked. A refused guest
                        // throws, which stops the remaining additions and makes the call answer
                        // null. Changes already made to the link in this call stay, since they
                        // were applied in place.
                        bool external = added is SMUser user && user.IsExternal;
                        if (external && !CanAddExternal(web, link))
                            throw new InvalidOperationException($"The link may not be shared with the guest '{added.Email}'.");
                        // The principal is ensured by its first non-empty login name, e-mail or
                        // name. The Contains check keeps the member list free of duplicates.
                        var principal = web.Server.EnsurePrincipal(NameOf(added), IsGroup(added));
                        if (!link.Members.Contains(principal))
                            link.Members.Add(principal);
                    }
                    return Task.FromResult(ToModel(web, link));
                }
            }
            catch (Exception ex)
            {
                Logger?.LogException(ex, "ShareLink: ");
                // Any failure, including a missing link or a refused guest, is logged and reported
                // as null rather than thrown.
                return Task.FromResult<SharingLinkInformation>(null);
            }
        }

        public Task<bool> DeleteShareLinks(Connection connection, List<SharingLinkInformation> links)
        {
            bool success = true;
            // A null list deletes nothing and answers true.
            foreach (var info in links ?? new List<SharingLinkInformation>())
            {
                var web = Web(connection, info.Site);
                lock (web.Server.SyncRoot)
                    success &= web.SharingLinks.RemoveAll(l => l.ShareId == info.ShareId) > 0;
            }
            return Task.FromResult(success);
        }

        /// <summary>The guests (users from outside the organization) who have access to the web or to a link of it.</summary>
        public Task<List<SMUser>> GetExternalUsers(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            var site = SiteCollectionOf(web);
            // Guests are picked by ToModel's IsExternal test on the login name. SiteUsers takes
            // the lock itself, so the admin flag is set afterwards in a separate locked pass.
            var users = SiteUsers(web).Select(p => (SMUser)ToModel(p)).Where(u => u.IsExternal).ToList();
            lock (web.Server.SyncRoot)
                foreach (var user in users)
                    user.IsSiteAdmin = site.SiteCollectionAdministrators.Any(a => a.Id == user.Id);
            return Task.FromResult(users);
        }

        public Task<bool> AddSiteCollectionAdmins(Connection connection, string siteUrl, List<SMUser> users)
        {
            var site = SiteCollectionOf(Web(connection, siteUrl));
            bool success = true;
            foreach (var user in users ?? new List<SMUser>())
            {
                // Find only resolves principals the server already knows, so a user it cannot
                // resolve is logged, fails the call and is skipped.
                var principal = Find(site, user);
                if (principal == null)
                {
                    Logger?.LogInfoMessage($"AddSiteCollectionAdmins: '{user.LoginName}' is not a user of {site.Url}.");
                    success = false;
                    continue;
                }
                // The Contains check makes adding an existing administrator a no-op that still
                // counts as success.
                lock (site.Server.SyncRoot)
                    if (!site.SiteCollectionAdministrators.Contains(principal))
                        site.SiteCollectionAdministrators.Add(principal);
            }
            return Task.FromResult(success);
        }

        /// <summary>The users who still have access to the web while their accounts are gone from the directory.</summary>
        public Task<List<SMUser>> GetDeadAccounts(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            // IsAccountDisabled marks the accounts gone from the directory. Candidates come from
            // SiteUsers, so members of groups with access and members of links are included.
            return Task.FromResult(SiteUsers(web).Where(p => p.IsAccountDisabled).Select(p => (SMUser)ToModel(p)).ToList());
        }

        /// <summary>Takes the users' access away from the web and the webs below it: their permissions, group memberships and links.</summary>
        public Task<bool> RemoveUsersFromSite(Connection connection, string siteUrl, List<SMUser> users)
        {
            var web = Web(connection, siteUrl);
            bool success = true;
            foreach (var user in users ?? new List<SMUser>())
            {
                // A user that cannot be resolved fails the call, and the other users are still
                // removed.
                var principal = Find(web, user);
                if (principal == null)
                {
                    Logger?.LogInfoMessage($"RemoveUsersFromSite: '{user.LoginName}' is not a user of {web.Url}.");
                    success = false;
                    continue;
                }
                lock (web.Server.SyncRoot)
                {
                    // Cleans the web itself and every web whose ParentWeb chain reaches it. ToList
                    // copies the selection before any collection is changed.
                    foreach (var w in web.Server.Webs.Where(w => w == web || IsBelow(w, web)).ToList())
                    {
                        // Direct assignments go on the web and its lists first. The loop below
                        // then clears membership only in groups that still hold an assignment on
                        // the web itself.
                        w.RoleAssignments.RemoveAll(a => a.Principal == principal);
                        foreach (var list in w.Lists)
                            list.RoleAssignments.RemoveAll(a => a.Principal == principal);
                        foreach (var a in w.RoleAssignments.Where(a => a.Principal.IsGroup))
                            a.Principal.Members.Remove(principal);
                        foreach (var link in w.SharingLinks)
                            link.Members.Remove(principal);
                    }
                }
            }
            return Task.FromResult(success);
        }

        public Task<List<SMAccessRequest>> GetAccessRequests(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            // Status text is parsed with case ignored, and an unknown status becomes the enum's
            // default value.
            lock (web.Server.SyncRoot)
                return Task.FromResult(web.AccessRequests.Select(r => new SMAccessRequest
                {
                    Id = r.Id, SiteUrl = web.Url, RequestedUrl = r.RequestedUrl, RequestedBy = (SMUser)ToModel(r.RequestedBy),
                    PermissionLevel = r.PermissionLevel, Message = r.Message, RequestedOn = r.RequestedOn, Status = Parse<SKAccessRequestStatus>(r.Status)
                }).ToList());
        }

        /// <summary>Gives each pending request's requester the level asked for on the web; a request no longer pending fails.</summary>
        public Task<bool> ApproveAccessRequests(Connection connection, string siteUrl, List<SMAccessRequest> requests)
        {
            return Task.FromResult(Respond(Web(connection, siteUrl), requests, true));
        }

        public Task<bool> DeclineAccessRequests(Connection connection, string siteUrl, List<SMAccessRequest> requests)
        {
            return Task.FromResult(Respond(Web(connection, siteUrl), requests, false));
        }

        /// <summary>
        /// Finds each request by Id on the web. An approval first grants the requested level
        /// through GrantOnWeb, which stops the web inheriting, and marks the request approved only
        /// when that grant succeeded. A decline just marks the request. Both the server's record
        /// and the caller's model get the new status, and the answer is false when any request
        /// failed.
        /// </summary>
        private bool Respond(SPWeb web, List<SMAccessRequest> requests, bool approve)
        {
            bool success = true;
            foreach (var request in requests ?? new List<SMAccessRequest>())
            {
                SPAccessRequest found;
                lock (web.Server.SyncRoot)
                    found = web.AccessRequests.FirstOrDefault(r => r.Id == request.Id);
                // A missing request and one already answered are treated alike: logged, counted as
                // a failure and skipped.
                if (found == null || found.Status != SKAccessRequestStatus.Pending.ToString())
                {
                    Logger?.LogInfoMessage($"AccessRequests: request {request.Id} on {web.Url} is not pending.");
                    success = false;
                    continue;
                }
                // skipMissingLevels is false, so a level the web does not define is still
                // attempted, and a logged error from it fails this request.
                if (approve && !GrantOnWeb(web, new List<SMPrincipal> { ToModel(found.RequestedBy) },
                        new List<SMPermissionLevel> { new SMPermissionLevel { Name = found.PermissionLevel } }, false))
                {
                    success = false;
                    continue;
                }
                found.Status = (approve ? SKAccessRequestStatus.Approved : SKAccessRequestStatus.Declined).ToString();
                request.Status = approve ? SKAccessRequestStatus.Approved : SKAccessRequestStatus.Declined;
            }
            return success;
        }

        /// <summary>The users let into the web: by its permissions (directly or through a group) or by a link of it.</summary>
        private static List<SPPrincipal> SiteUsers(SPWeb web)
        {
            lock (web.Server.SyncRoot)
            {
                // Groups are flattened one level into their members, and link members are added.
                // Any principal still a group, such as a group nested in a group or a group on a
                // link, is dropped. Duplicates are removed before the users are sorted by title.
                return web.EffectiveRoleAssignments.SelectMany(a => a.Principal.IsGroup ? a.Principal.Members : new List<SPPrincipal> { a.Principal })
                    .Concat(web.SharingLinks.SelectMany(l => l.Members))
                    .Where(p => !p.IsGroup).Distinct().OrderBy(p => p.Title).ToList();
            }
        }

        /// <summary>The root web of the site collection the web belongs to.</summary>
        private static SPWeb SiteCollectionOf(SPWeb web)
        {
            var roots = SiteCollections(web.Server);
            // Among the collection roots that are the web or above it, the nearest has the longest
            // server-relative URL. Example: if "/" and "/sites/hr" both qualify for
            // "/sites/hr/team", "/sites/hr" (9 characters) beats "/" (1 character). A web under no
            // root falls back to itself.
            return roots.Where(r => r == web || IsBelow(web, r)).OrderByDescending(r => r.ServerRelativeUrl.Length).FirstOrDefault() ?? web;
        }

        private static bool IsBelow(SPWeb web, SPWeb ancestor)
        {
            // Walks up the ParentWeb chain, so a web never counts as below itself.
            for (var parent = web.ParentWeb; parent != null; parent = parent.ParentWeb)
                if (parent == ancestor)
                    return true;
            return false;
        }

        private static bool CanAddExternal(SPWeb web, SPSharingLink link)
        {
            var capability = Parse<SharingCapabilities>(SiteCollectionOf(web).Sharing.SharingCapability);
            // Guests may be added only to links of kind "Direct", and only when the site
            // collection's capability is at least ExternalUserSharingOnly in enum order.
            return link.LinkKind == "Direct" && capability >= SharingCapabilities.ExternalUserSharingOnly;
        }

        private static bool Same(SPPrincipal principal, SMPrincipal model)
        {
            // Matches when either of the model's non-empty login name or e-mail equals the
            // principal's login name or e-mail, ignoring case. A null model never matches.
            return model != null && new[] { model.LoginName, model.Email }.Any(n => !string.IsNullOrEmpty(n)
                       && (string.Equals(principal.LoginName, n, StringComparison.OrdinalIgnoreCase) || string.Equals(principal.Email, n, StringComparison.OrdinalIgnoreCase)));
        }

        private SharingLinkInformation ToModel(SPWeb web, SPSharingLink link)
        {
            // The stored kind text is parsed, so an unknown kind becomes the enum's default value.
            var kind = Parse<SharingLinkKind>(link.LinkKind);
            bool anonymous = kind == SharingLinkKind.AnonymousView || kind == SharingLinkKind.AnonymousEdit;
            var members = link.Members.Select(m => new ObjectSharingInformationUser { Id = m.Id, Principal = ToModel(m) }).ToList();
            return new SharingLinkInformation
            {
                ShareId = link.ShareId,
                Link = link.Url,
                ItemUrl = link.ItemUrl,
                List = link.List?.Title,
                Site = web.Url,
                LinkKind = kind,
                IsEditLink = link.IsEditLink || kind == SharingLinkKind.OrganizationEdit || kind == SharingLinkKind.AnonymousEdit,
                AllowsAnonymousAccess = anonymous,
                RestrictedShareMembership = kind == SharingLinkKind.Direct,
                CanAddExternalPrincipal = CanAddExternal(web, link),
                RequiresPassword = anonymous && !string.IsNullOrEmpty(link.Password),
                PasswordLastModifiedBy = link.PasswordLastModifiedBy == null ? null : ToModel(link.PasswordLastModifiedBy),
                Expiration = link.Expiration,
                LinkMembers = members,
                SharedWith = string.Join("; ", members.Select(m => m.Name))
            };
        }

        private static T Parse<T>(string value) where T : struct
        {
            // Case is ignored. A null, empty or unknown value gives default(T) instead of
            // throwing.
            return Enum.TryParse(value, true, out T result) ? result : default(T);
        }
    }
}

/*
 * Checks the Security Manager's sharing settings, sharing links, guest users, disabled accounts
 * and access requests by calling the ISecurityManager that a run resolves from the Autofac
 * container. xUnit builds a new instance for each test, so each test starts its own SharePoint
 * server on the next port from the shared static counter and stops it in Dispose. A test first
 * seeds /sites/hr directly on the server with users, groups, links, requests or sharing flags. It
 * then acts through the service and checks the result through the service or on the web's own
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Requests;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SecurityManager
{
    /// <summary>
    /// The Security Manager's sharing, guest, dead-account and access-request jobs through the
    /// service the dialogs get from the run's factory, against the SharePoint stand-in: the site
    /// collection /sites/hr, where the current user has full control.
    /// </summary>
    public class SharingAndAccessTests : IDisposable
    {
        /// <summary>
        /// The counter is shared by all instances, and Interlocked.Increment gives each constructor
        /// run its own port, starting at 7501.
        /// </summary>
        private static int _port = 7500;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
        private readonly ISecurityManager _manager;
        private readonly SPWeb _hr;

        public SharingAndAccessTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _hr = _sp.AddWeb("/sites/hr", "HR");
            // The web gets its own assignments without copying its parent's, and the current user
            // gets Full Control on them, so grants the tests add land on /sites/hr alone.
            _hr.BreakRoleInheritance(false);
            _hr.AddRoleAssignment(_sp.CurrentUser, "Full Control");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // Site and root are both the server's base URL, and each call below passes the
            // /sites/hr URL separately.
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            // The run the Security Manager screen makes for its picked connection.
            _manager = SiteMangementViewModel.NewRun(_container, _connection).GetInstance<ISecurityManager>();
        }

        /// <summary>
        /// The service is disposed first, then the container it came from, then the server it talks
        /// to.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
            _container.Dispose();
            _sp.Stop();
        }

        // A site may not allow more sharing than its tenant; within that, its settings are saved.
        [Fact]
        public async Task SharingSettingsStayWithinTheTenant()
        {
            // The tenant's limit is set below ExternalUserAndGuestSharing, so the site's request
            // for that level below is refused.
            _sp.TenantSharing.SharingCapability = "ExternalUserSharingOnly";
            var settings = await _manager.GetSiteSharingProperties(_connection, _hr.Url);
            Assert.Equal(_hr.Url, settings.SiteCollection.SiteUrl);

            settings.SharingCapability = SharingCapabilities.ExternalUserAndGuestSharing;
            Assert.False(await _manager.UpdateSiteCollsSharingSettings(_connection, new List<SiteCollSharingSettings> { settings }, true));
            // ExistingExternalUserSharingOnly is within the tenant's limit, so this update
            // succeeds and also saves the block list and the member-sharing flag.
            settings.SharingCapability = SharingCapabilities.ExistingExternalUserSharingOnly;
            settings.SharingDomainRestrictionMode = SharingDomainRestrictionModes.BlockList;
            settings.SharingBlockedDomainList = "rival.com";
            settings.MembersCanShare = false;
            Assert.True(await _manager.UpdateSiteCollsSharingSettings(_connection, new List<SiteCollSharingSettings> { settings }, true));

            // Reading the settings again shows the values were stored on the server, not just kept
            // on the settings object.
            var saved = await _manager.GetSiteSharingProperties(_connection, _hr.Url);
            Assert.Equal(SharingCapabilities.ExistingExternalUserSharingOnly, saved.SharingCapability);
            Assert.Equal("rival.com", saved.SharingBlockedDomainList);
            Assert.False(await _manager.HasMembersCanShare(_connection, _hr.Url));
        }

        // Editing a people link: a member is added and one removed; a guest only where the site shares with guests.
        [Fact]
        public async Task EditShareLinkMembers()
        {
            var ann = _sp.AddUser("ann@contoso.com", "Ann", "ann@contoso.com");
            // The link is put on the web directly with Ann as its only member, and the service
            // reports members by display name in SharedWith.
            _hr.SharingLinks.Add(new SPSharingLink { Url = _hr.Url + "/:w:/s/doc", ItemUrl = "/sites/hr/Shared Documents/doc.docx", Members = { ann } });
            var link = Assert.Single(await _manager.GetShareLinks(_connection, _hr.Url));
            Assert.Equal("Ann", link.SharedWith);

            // Adding Bob and removing every current member (Ann) in one request leaves Bob alone
            // on the link.
            var edited = await _manager.ShareLink(_connection, new ShareLinkRequest
            {
                SharingLinkInformation = link,
                AddedPrincipals = new List<SMPrincipal> { new SMUser { LoginName = "bob@contoso.com", Name = "Bob" } },
                RemovedPrincipals = link.LinkMembers
            });
            Assert.Equal(new[] { "bob@contoso.com" }, edited.LinkMembers.Select(m => m.LoginName));

            // With the site's own sharing turned off, a request that adds an external principal
            // returns null instead of an edited link.
            _hr.Sharing.SharingCapability = "Disabled";
            Assert.Null(await _manager.ShareLink(_connection, new ShareLinkRequest
            {
                SharingLinkInformation = link,
                AddedPrincipals = new List<SMPrincipal> { new SMUser { LoginName = "guest@fabrikam.com", Email = "guest@fabrikam.com", IsExternal = true } }
            }));
        }

        // Guests are found through their permissions and links, and removing one takes both away.
        [Fact]
        public async Task ListAndRemoveExternalUsers()
        {
            // Eve reaches the site both through a Read assignment and as a link member, yet the
            // listing holds her once.
            var guest = _sp.AddUser("i:0#.f|membership|eve_fabrikam.com#ext#@contoso.onmicrosoft.com", "Eve", "eve@fabrikam.com");
            _hr.AddRoleAssignment(guest, "Read");
            _hr.SharingLinks.Add(new SPSharingLink { Url = _hr.Url + "/:f:/s/x", Members = { guest } });
            var users = await _manager.GetExternalUsers(_connection, _hr.Url);
            Assert.Equal("Eve", Assert.Single(users).Name);

            // Removal has to clear both paths: the next query finds no guest, and the link's
            // member list is empty.
            Assert.True(await _manager.RemoveUsersFromSite(_connection, _hr.Url, users));
            Assert.Empty(await _manager.GetExternalUsers(_connection, _hr.Url));
            Assert.Empty(_hr.SharingLinks[0].Members);
        }

        // Guests ticked in the external users dialog become site collection administrators.
        [Fact]
        public async Task AddExternalUsersAsSiteCollectionAdmins()
        {
            var guest = _sp.AddUser("i:0#.f|membership|eve_fabrikam.com#ext#@contoso.onmicrosoft.com", "Eve", "eve@fabrikam.com");
            _hr.AddRoleAssignment(guest, "Read");
            var users = await _manager.GetExternalUsers(_connection, _hr.Url);
            Assert.False(Assert.Single(users).IsSiteAdmin);

            // The user objects the listing returned are passed straight back, and listing again
            // shows the admin flag now set.
            Assert.True(await _manager.AddSiteCollectionAdmins(_connection, _hr.Url, users));
            Assert.True(Assert.Single(await _manager.GetExternalUsers(_connection, _hr.Url)).IsSiteAdmin);
        }

        // Accounts gone from the directory that still reach the site through a group are dead accounts.
        [Fact]
        public async Task FindDeadAccountsThroughGroups()
        {
            var group = _sp.AddGroup("HR Members");
            var gone = _sp.AddUser("old@contoso.com", "Old", "old@contoso.com");
            // The disabled flag is what makes an account dead; New, in the same group and still
            // enabled, is not reported.
            gone.IsAccountDisabled = true;
            group.Members.Add(gone);
            group.Members.Add(_sp.AddUser("new@contoso.com", "New", "new@contoso.com"));
            // The group holds the Edit assignment, not the users, so both accounts reach the site
            // only through it.
            _hr.AddRoleAssignment(group, "Edit");
            Assert.Equal("old@contoso.com", Assert.Single(await _manager.GetDeadAccounts(_connection, _hr.Url)).LoginName);
        }

        // Approving a request grants the level asked for; a request already answered is not answered again.
        [Fact]
        public async Task ApproveAndDeclineAccessRequests()
        {
            var carl = _sp.AddUser("carl@contoso.com", "Carl", "carl@contoso.com");
            // Carl asks for Contribute on the web itself, and the service lists the request as
            // Pending.
            _hr.AccessRequests.Add(new SPAccessRequest { Id = 1, RequestedBy = carl, RequestedUrl = _hr.Url, PermissionLevel = "Contribute" });
            var requests = await _manager.GetAccessRequests(_connection, _hr.Url);
            Assert.Equal(SKAccessRequestStatus.Pending, Assert.Single(requests).Status);

            Assert.True(await _manager.ApproveAccessRequests(_connection, _hr.Url, requests));
            Assert.Equal(new[] { "Contribute" }, _hr.RoleAssignments.Single(a => a.Principal == carl).Roles);
            // Declining the same request after approval returns false and leaves its status at
            // Approved.
            Assert.False(await _manager.DeclineAccessRequests(_connection, _hr.Url, requests));
            Assert.Equal(SKAccessRequestStatus.Approved, (await _manager.GetAccessRequests(_connection, _hr.Url))[0].Status);
        }
    }
}

/*
 * Checks the Security Manager's guest permission listing and the browser sign-in's site resolution
 * against a local SharePointServer with site collection /sites/hr, whose role inheritance is
 * broken and where the current user holds Full Control. The constructor registers
 * MigrationServicesModule with Autofac and makes the run that SiteMangementViewModel.NewRun makes
 * for a picked connection, keeping that run's config and ISecurityManager. The guest test lists
 * external users, then their permissions, expecting direct and group-granted levels; the sign-in
 * test resolves a page address to its web and reads the signed-in user.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SecurityManager
{
    /// <summary>
    /// The external user permissions check (QACheckPermissionDialogViewModel's guest listing: the
    /// site's guests, then what each may do there) and the browser sign-in's site check, against the
    /// SharePoint stand-in's site collection /sites/hr.
    /// </summary>
    public class ExternalUserPermissionsTests : IDisposable
    {
        /// <summary>
        /// Starts at 19600, away from the other governance class's range, and Interlocked.Increment
        /// gives each instance its own port.
        /// </summary>
        private static int _port = 19600;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
        private readonly MigrationConfigPackage _config;
        private readonly ISecurityManager _manager;
        private readonly SPWeb _hr;

        public ExternalUserPermissionsTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _hr = _sp.AddWeb("/sites/hr", "HR");
            // Broken inheritance gives the web role assignments of its own, which the tests add
            // to.
            _hr.BreakRoleInheritance(false);
            _hr.AddRoleAssignment(_sp.CurrentUser, "Full Control");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // SiteUrl and RootSiteUrl are both the server root; the HR web's address is passed to
            // each call.
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            // The run the Security Manager screen makes for its picked connection.
            var factory = SiteMangementViewModel.NewRun(_container, _connection);
            _config = factory.MigrationConfig;
            _manager = factory.GetInstance<ISecurityManager>();
        }

        /// <summary>
        /// The manager is disposed before the container it came from, and the server is stopped
        /// last.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
            _container.Dispose();
            _sp.Stop();
        }

        // Only guests are listed: one with a level of its own, one through a group; members are not.
        [Fact]
        public async Task GuestsPermissionsDirectAndThroughGroups()
        {
            // Both logins use the #ext# form of external accounts; the first gets Contribute
            // directly, the second reaches the web only through the group's Read, and the group's
            // internal member must not be listed.
            var eve = _sp.AddUser("i:0#.f|membership|eve_fabrikam.com#ext#@contoso.onmicrosoft.com", "Eve", "eve@fabrikam.com");
            var finn = _sp.AddUser("i:0#.f|membership|finn_fabrikam.com#ext#@contoso.onmicrosoft.com", "Finn", "finn@fabrikam.com");
            var visitors = _sp.AddGroup("HR Visitors");
            visitors.Members.Add(finn);
            visitors.Members.Add(_sp.AddUser("jane@contoso.com", "Jane", "jane@contoso.com"));
            _hr.AddRoleAssignment(eve, "Contribute");
            _hr.AddRoleAssignment(visitors, "Read");

            var site = new Resource { SiteUrl = _hr.Url, NodeType = SharePointSiteObject.Web };
            var guests = await _manager.GetExternalUsers(_connection, site.SiteUrl);
            // The guests are cast to SMPrincipal for the permission check, which returns one row
            // per guest.
            var rows = await _manager.StartCheckPermissions(_connection, guests.Cast<SMPrincipal>().ToList(), site);

            // Exactly two names, sorted, so the internal group member was left out.
            Assert.Equal(new[] { "Eve", "Finn" }, rows.Select(r => r.Member.Name).OrderBy(n => n));
            Assert.Equal("Contribute", rows.Single(r => r.Member.Name == "Eve").RoleDefs);
            var viaGroup = rows.Single(r => r.Member.Name == "Finn");
            // A guest granted access through a group reports that group in GroupUser and the
            // group's level in RoleDefs.
            Assert.Equal("HR Visitors", viaGroup.GroupUser.Name);
            Assert.Equal("Read", viaGroup.RoleDefs);
        }

        // The browser sign-in's check of a page address: the web holding it, not on SharePoint Online here, and who is signed in.
        [Fact]
        public void BrowserSignInResolvesTheSite()
        {
            // Sets the server's signed-in user to a newly added account, so GetCurrentUser below
            // returns that account.
            _sp.CurrentUserLoginName = _sp.AddUser("i:0#.f|membership|amy@contoso.com", "Amy", "amy@contoso.com").LoginName;
            // A page address with a query string, as a user might type it; GetCorrectSiteUrl is
            // expected to walk it back to the web that holds the page.
            string typed = SKHelper.TrimSiteURL(_hr.Url + "/SitePages/Home.aspx?web=1");
            var connection = new Connection { SiteUrl = typed, AuthenticationType = AuthenticationType.CookieAsIs };
            using (var service = new SKWebService(connection, typed, _config))
                Assert.Equal(_hr.Url, service.GetCorrectSiteUrl(connection, typed));
            using (var client = new SPClient(connection, _hr.Url, _config))
            {
                // The local server does not count as SharePoint Online, and the signed-in user is
                // read back by email.
                Assert.False(client.IsSharePointOnline());
                Assert.Equal("amy@contoso.com", client.GetCurrentUser().Email);
            }
        }
    }
}

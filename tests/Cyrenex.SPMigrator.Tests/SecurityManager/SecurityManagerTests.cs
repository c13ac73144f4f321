using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SecurityManager
{
    /// <summary>
    /// The Security Manager's jobs through the service its screens get from the run's factory,
    /// against the SharePoint stand-in: a root site with the sub-site /sites/hr, which inherits.
    /// </summary>
    public class SecurityManagerTests : IDisposable
    {
        private static int _port = 7100;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
        private readonly IMigrationBaseFactory _run;
        private readonly ISecurityManager _manager;
        private readonly SPWeb _root, _hr;
        private readonly string _hrUrl;

        public SecurityManagerTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _root = _sp.FindWeb("/");
            _hr = _sp.AddWeb("/sites/hr", "HR");
            _hrUrl = _hr.Url;
            _root.AddRoleAssignment(_sp.CurrentUser, "Full Control");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            // The run the Security Manager screen makes for its picked connection.
            _run = SiteMangementViewModel.NewRun(_container, _connection);
            _manager = _run.GetInstance<ISecurityManager>();
        }

        public void Dispose()
        {
            _manager.Dispose();
            _container.Dispose();
            _sp.Stop();
        }

        private static SMUser User(string login) => new SMUser { LoginName = login, Name = login };

        // Grant on an inheriting site breaks inheritance keeping what it inherited; check finds
        // the grant; removal takes it away again.
        [Fact]
        public async Task GrantCheckAndRemovePermissions()
        {
            Assert.False(await _manager.WebHasUniqueRoleAssignments(_connection, _hrUrl));
            var jane = User("jane@example.org");
            Assert.True(await _manager.GrantPermission(_connection, _hrUrl, new List<SMPrincipal> { jane },
                new List<SMPermissionLevel> { new SMPermissionLevel { Name = "Edit" } }, true, new SMOptions(), null));

            Assert.True(await _manager.WebHasUniqueRoleAssignments(_connection, _hrUrl));
            var assignments = await _manager.GetRoleAssignments(_connection, _hrUrl, null);
            Assert.Equal(new[] { "Full Control", "Edit" }, assignments.Select(a => a.RoleDefs));
            var check = await _manager.StartCheckPermissions(_connection, new List<SMPrincipal> { jane }, new Resource { SiteUrl = _hrUrl });
            Assert.Equal("Edit", Assert.Single(check).RoleDefs);

            Assert.True(await _manager.RemovePermissions(_connection, new List<SMResource> { new SMResource { Url = _hrUrl } },
                new List<SMPrincipal> { jane }, null, true, new SMOptions()));
            Assert.Empty(await _manager.StartCheckPermissions(_connection, new List<SMPrincipal> { jane }, new Resource { SiteUrl = _hrUrl }));
            Assert.DoesNotContain(_root.RoleAssignments, a => a.Principal.LoginName == jane.LoginName);
        }

        // The inherit/break buttons and Compare Inheritance: breaking without copying leaves the
        // sub-site empty while its parent still gives Full Control; restoring inheritance brings
        // that back; a site collection's root has no parent to inherit from.
        [Fact]
        public async Task BreakCompareAndRestoreInheritance()
        {
            Assert.True(await _manager.BreakRoleInheritance(_connection, _hrUrl, false));
            Assert.Empty(await _manager.GetRoleAssignments(_connection, _hrUrl, null));
            Assert.Equal("Full Control", Assert.Single(await _manager.GetParentRoleAssignments(_connection, _hrUrl)).RoleDefs);

            Assert.True(await _manager.ResetRoleInheritance(_connection, _hrUrl));
            Assert.False(await _manager.WebHasUniqueRoleAssignments(_connection, _hrUrl));
            Assert.Equal("Full Control", Assert.Single(await _manager.GetRoleAssignments(_connection, _hrUrl, null)).RoleDefs);
            Assert.False(await _manager.ResetRoleInheritance(_connection, _root.Url));
            Assert.Empty(await _manager.GetParentRoleAssignments(_connection, _root.Url));
        }

        // The site tree: a sub-site opens onto its own sub-sites and lists.
        [Fact]
        public async Task SiteTreeOpensASubSiteOnItsOwnChildren()
        {
            _sp.AddWeb("/sites/hr/team", "Team");
            _hr.AddList("Docs", "Docs", true);
            var factory = SiteMangementViewModel.NewRun(_container, _connection);
            var explorer = new SiteExplorerBase { MigrationBaseFactory = factory, MigrationConfig = factory.MigrationConfig };

            var hr = (await explorer.LoadChildren(null, _connection, true)).Single(r => r.SiteUrl == _hrUrl);

            var children = await explorer.LoadChildren(hr, _connection, true);
            Assert.Equal(new[] { "Team", "Docs" }, children.Select(r => r.Name));
            // The sub-site is in the site collection /sites/hr (the grant pickers search there).
            Assert.Equal(_hrUrl, children[0].SiteCollectionUrl);
        }

        // The screen's tree, named by the screen as it is made, picks the connection's site on its
        // own and tells that screen (whose pane then opens), on one thread as WPF's dispatcher runs it.
        [Fact]
        public void SiteTreeTellsItsScreenOfTheFirstSelection()
        {
            var factory = SiteMangementViewModel.NewRun(_container, _connection);
            var (ui, events, seen, screenId) = (new UiThread(), new Caliburn.Micro.EventAggregator(), new Seen(), Guid.NewGuid());
            events.Subscribe(seen);
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                var tree = new SiteTreeViewModel(factory, events, _connection, new SiteExplorerBase { MigrationBaseFactory = factory, MigrationConfig = factory.MigrationConfig }) { ViewModelId = screenId };
                // It picks nothing while the screen is still making it, before the screen has named it.
                Assert.Empty(tree.SelectedResourceNodes);
                while (seen.Messages.Count == 0 && ui.Work.TryTake(out var work, 5000))
                    work();
            }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
            var message = Assert.Single(seen.Messages);
            Assert.Equal((screenId, _root.Title), (message.ViewModelId, message.Resource?.Name));
        }

        // A pane's search opened with nothing typed yet narrows nothing: the lists pane's
        // permission boxes still filter its lists, and a group's View more shows its users.
        [Fact]
        public async Task PanesWithSearchOpenedButEmptyKeepTheirRows()
        {
            _hr.AddList("Docs", "Docs", true);
            var site = new Resource(SharePointSiteObject.Web) { SiteUrl = _hrUrl };
            var lists = new ManagePermissionsViewModel(_run, new Caliburn.Micro.EventAggregator(), null, _connection, site, Guid.Empty);
            await lists.GetLists();
            lists.Search();
            lists.IsUniquePermissionChecked = false;
            while (lists.IsBusy)
                await Task.Delay(10);
            Assert.Equal("Docs", Assert.Single(lists.Resources).Resource.Name);

            var groups = new GroupsViewModel(_run, new Caliburn.Micro.EventAggregator(), null, _connection, site, Guid.Empty);
            var group = new SecurityGroup(new SKMRoleAssignment { Member = new SMGroup { Name = "HR Members" } }, true, null);
            group.rawUsers.AddRange(Enumerable.Range(0, 12).Select(i => new SecurityUser(User("u" + i), group)));
            groups.Search();
            groups.ViewMoreUsers(group);
            Assert.Equal(12, group.Users.Count);
        }

        private class UiThread : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Work.Add(() => d(state));
        }

        private class Seen : Caliburn.Micro.IHandle<SiteChangedMessage>
        {
            public readonly List<SiteChangedMessage> Messages = new List<SiteChangedMessage>();
            public void Handle(SiteChangedMessage message) => Messages.Add(message);
        }

        // A list pane: breaking without copying empties the list and leaves its web alone; the
        // pane's grant and removal change only the list; compare reads the web; restoring brings
        // the web's permissions back. Lists ticked on the lists tab are granted together.
        [Fact]
        public async Task ListInheritanceGrantAndRemoveActOnTheList()
        {
            var docs = _hr.AddList("Docs", "Docs", true);
            var tasks = _hr.AddList("Tasks", "Lists/Tasks", false);
            var list = (await _manager.GetLists(_connection, _hrUrl)).Single(l => l.Id == docs.Id).ToResource();
            Assert.False(list.HasUniquePermission);
            Assert.True(await _manager.BreakRoleInheritance(_connection, _hrUrl, false, docs.Id));
            Assert.Empty(await _manager.GetRoleAssignments(_connection, _hrUrl, docs.Id));
            Assert.False(await _manager.WebHasUniqueRoleAssignments(_connection, _hrUrl));
            Assert.Equal("Full Control", Assert.Single(await _manager.GetParentRoleAssignments(_connection, _hrUrl, docs.Id)).RoleDefs);

            var edit = new List<SMPermissionLevel> { new SMPermissionLevel { Name = "Edit" } };
            Assert.True(await _manager.GrantPermission(_connection, _hrUrl, new List<SMPrincipal> { User("jane") }, edit, true, new SMOptions(), list));
            var rows = await _manager.GetRoleAssignments(_connection, _hrUrl, docs.Id);
            Assert.Equal("Edit", Assert.Single(rows).RoleDefs);
            Assert.True(await _manager.RemoveRoleAssignments(_connection, _hrUrl, rows, true));
            Assert.Empty(docs.RoleAssignments);
            // The removal's report row (as Edit Permissions on the list's row writes it) names the list and its URL.
            var row = Assert.Single(_run.MigrationConfig.SMReportItems);
            Assert.Equal(("jane", "Docs", _sp.BaseUrl + docs.RootFolderUrl), (row.Title, row.Resource.Title, row.Resource.Url));
            Assert.True(await _manager.ResetRoleInheritance(_connection, _hrUrl, docs.Id));
            Assert.Equal("Full Control", Assert.Single(await _manager.GetRoleAssignments(_connection, _hrUrl, docs.Id)).RoleDefs);

            Assert.True(await _manager.GrantPermissions(_connection, new List<SMResource> { new SMResource { Title = "Tasks", SiteUrl = _hrUrl, SPSiteObject = SharePointSiteObject.List } },
                new List<SMPrincipal> { User("bob") }, false, edit, new SMOptions()));
            Assert.Equal("bob", tasks.RoleAssignments.Last().Principal.LoginName);
            Assert.DoesNotContain(_root.RoleAssignments, a => a.Principal.LoginName == "jane" || a.Principal.LoginName == "bob");
        }

        // Browsing a tenant's tree: its site collections (root first, personal sites apart as
        // OneDrive), and a site's lists marked as inheriting their web's permissions.
        [Fact]
        public async Task BrowseTenantSiteTree()
        {
            _sp.AddWeb("/sites/hr/team", "Team");
            _sp.AddWeb("/personal/jane", "Jane");
            var sites = await _manager.GetOnlineSiteCollection(_connection, _sp.BaseUrl);
            Assert.Equal(2, sites.Count);
            Assert.Equal(SharePointSiteObject.TenantRoot, sites[0].NodeType);
            Assert.Equal(SharePointSiteObject.SiteCollection, sites[1].NodeType);
            Assert.Equal(_hrUrl, sites[1].SiteUrl);
            Assert.Equal("Jane", Assert.Single(await _manager.GetOneDriveResources(_connection, _sp.BaseUrl)).Name);
            Assert.Equal("Team", Assert.Single(await _manager.GetWebs(_connection, _hrUrl)).Title);
        }

        // No level chosen gives the site's default level; a level the site lacks fails the grant.
        [Fact]
        public async Task GrantGivesDefaultLevelAndRefusesUnknownLevel()
        {
            var levels = await _manager.GetPermissionLevels(_connection, _hrUrl);
            Assert.DoesNotContain(levels, l => l.Name == "Limited Access");
            Assert.Equal("Read", levels.Single(l => l.IsDefaultPermission).Name);

            Assert.True(await _manager.GrantPermissions(_connection, new List<Resource> { new Resource { SiteUrl = _hrUrl } },
                new List<SMPrincipal> { User("bob") }, true, new List<SMPermissionLevel>(), new SMOptions()));
            Assert.Equal(new[] { "Read" }, _hr.RoleAssignments.Single(a => a.Principal.LoginName == "bob").Roles);
            Assert.False(await _manager.GrantPermission(_connection, _hrUrl, new List<SMPrincipal> { User("bob") },
                new List<SMPermissionLevel> { new SMPermissionLevel { Name = "No Such Level" } }, true, new SMOptions(), null));
        }

        // Default groups: new groups are created with their users and levels and become the
        // site's groups; members are then added and removed.
        [Fact]
        public async Task SetUpDefaultGroupsAndManageMembers()
        {
            var groups = new SKAssociatedGroups
            {
                AssociatedOwnerGroup = new SMGroup { Name = "HR Owners", Users = new List<SMUser> { User("ann") } },
                AssociatedMemberGroup = new SMGroup { Name = "HR Members" },
                AssociatedVisitorGroup = new SMGroup { Name = "HR Visitors" }
            };
            Assert.True(await _manager.SetupDefaultGroups(_connection, new Resource { SiteUrl = _hrUrl }, groups));
            var defaults = await _manager.GetDefaultGroups(_connection, _hrUrl);
            Assert.Equal("HR Members", defaults.AssociatedMemberGroup.Name);
            Assert.Contains(await _manager.GetRoleAssignments(_connection, _hrUrl, null), a => a.Member.Name == "HR Owners" && a.RoleDefs == "Full Control");

            var members = (await _manager.GetGroups(_connection, _hrUrl)).Single(g => g.Name == "HR Members");
            Assert.True(await _manager.AddUsersToGroups(_connection, new List<SMUser> { User("carl"), User("dora") }, new List<SMGroup> { members }));
            Assert.True(await _manager.DeleteUsersFromGroups(_connection, new List<SMUser> { User("carl") }, new List<SMGroup> { members }));
            Assert.Equal(new[] { "dora" }, (await _manager.GetGroupUsers(_connection, members, _hrUrl)).Select(u => u.LoginName));

            // A user of a group gets the group's levels in a check, named through the group.
            var check = await _manager.StartCheckPermissions(_connection, new List<SMPrincipal> { User("dora") }, new Resource { SiteUrl = _hrUrl });
            Assert.Equal("HR Members", Assert.Single(check).GroupUser.Name);
            // The current user created the groups, so may manage them; a group marked new that exists is refused.
            Assert.True((await _manager.GetCurrentUserPermissionsOnGroup(_connection, _hrUrl, members)).CanCurrentUserManageGroup);
            Assert.False(await _manager.SetupDefaultGroups(_connection, new Resource { SiteUrl = _hrUrl }, new SKAssociatedGroups { AssociatedMemberGroup = new SMGroup { Name = "HR Members" } }));
        }

        // Whether a user may see and edit a group's members follows the group's settings.
        [Fact]
        public async Task GroupSettingsDecideWhatAMemberMayDo()
        {
            var group = _sp.AddGroup("Project");
            group.Members.Add(_sp.CurrentUser);
            _root.RoleAssignments.Clear();
            var model = await _manager.GetCurrentUserPermissionsOnGroupAndUsers(_connection, _hrUrl, new SMGroup { Name = "Project" });
            Assert.True(model.CanCurrentUserViewMembership);
            Assert.False(model.CanCurrentUserEditMembership);
            Assert.Single(model.Users);
            group.AllowMembersEditMembership = true;
            Assert.True((await _manager.GetCurrentUserPermissionsOnGroup(_connection, _hrUrl, new SMGroup { Name = "Project" })).CanCurrentUserEditMembership);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CommonViews;
using netDumbster.smtp;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SecurityManager
{
    /// <summary>
    /// The grant permissions dialog's choices (a site's groups and levels), granting through a
    /// group, creating a group and a permission level, against the SharePoint stand-in.
    /// </summary>
    public class GrantAndGroupsTests : IDisposable
    {
        private static int _port = 7600;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
        private readonly IMigrationBaseFactory _run;
        private readonly ISecurityManager _manager;
        private readonly SPWeb _root;

        public GrantAndGroupsTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _root = _sp.FindWeb("/");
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

        // A group made with a level shows among the site's grant choices; granting that choice
        // makes the user a member of the group, not a holder of a level of their own.
        [Fact]
        public async Task CreatedGroupIsAGrantChoiceThatAddsMembers()
        {
            var group = await _manager.CreateGroup(_connection, _root.Url, new SMGroup { Name = "Editors" }, new List<SMPermissionLevel> { new SMPermissionLevel { Name = "Edit" } });

            var setting = Assert.Single(await _manager.GetSharingSettings(_connection, new List<Resource> { new Resource { SiteUrl = _root.Url } }, true, true));
            Assert.True(setting.CanShare);
            var choice = Assert.Single(setting.GroupPermissions, g => g.Name == "Editors");
            Assert.Equal("group:" + group.Id, choice.ID);
            Assert.Contains(setting.PermissionLevelPermissions, l => l.ID == "role:Read" && l.IsDefaultPermission);

            var jane = new SMUser { LoginName = "jane@example.org", Name = "jane" };
            Assert.True(await _manager.GrantPermission(_connection, _root.Url, new List<SMPrincipal> { jane }, new List<SMPermissionLevel> { choice }, true, new SMOptions(), null));
            var editors = _sp.Principals.Single(p => p.IsGroup && p.Title == "Editors");
            Assert.Contains(editors.Members, m => m.LoginName == "jane@example.org");
            Assert.DoesNotContain(_root.RoleAssignments, a => a.Principal.LoginName == "jane@example.org");
        }

        // Grant on a site with its "Lists and libraries" box reaches the lists with their own
        // permissions, with "Items" too the items with their own; inheriting ones are left as they are.
        // A removal with the boxes (as Edit Permissions makes before granting the new level) reaches as far.
        [Fact]
        public async Task ListsAndItemsBoxesReachWhatHasItsOwnPermissions()
        {
            var notes = _root.AddList("Notes", "Lists/Notes", false);
            var item = notes.AddItem(new Dictionary<string, string> { ["Title"] = "Salaries" });
            item.BreakRoleInheritance();
            var closed = _root.AddList("Closed", "Lists/Closed", false);
            closed.BreakRoleInheritance(true);
            var edit = new List<SMPermissionLevel> { new SMPermissionLevel { Name = "Edit" } };
            foreach (var (login, options) in new[] { ("ann@example.org", new SMOptions()), ("bob@example.org", new SMOptions { CanIncludeLists = true }),
                         ("cy@example.org", new SMOptions { CanIncludeLists = true, CanIncludeItems = true }) })
                Assert.True(await _manager.GrantPermission(_connection, _root.Url, new List<SMPrincipal> { new SMUser { LoginName = login, Name = login } }, edit, true, options, null));

            string Holders(List<SPRoleAssignment> assignments) => string.Join(" ", assignments.Where(a => a.Roles.Contains("Edit")).Select(a => a.Principal.LoginName));
            Assert.Equal("ann@example.org bob@example.org cy@example.org", Holders(_root.RoleAssignments));
            Assert.Equal("bob@example.org cy@example.org", Holders(closed.RoleAssignments));
            Assert.Equal("cy@example.org", Holders(item.RoleAssignments));
            Assert.False(notes.HasUniqueRoleAssignments);

            Assert.True(await _manager.RemovePermissions(_connection, new List<SMResource> { new SMResource { Url = _root.Url } },
                new List<SMPrincipal> { new SMUser { LoginName = "cy@example.org" } }, edit, false, new SMOptions { CanIncludeLists = true, CanIncludeItems = true }));
            Assert.Equal(("ann@example.org bob@example.org", "bob@example.org", ""), (Holders(_root.RoleAssignments), Holders(closed.RoleAssignments), Holders(item.RoleAssignments)));

            // On a list (as Edit Permissions on a list's row asks), Items reaches that list's items with their own permissions only.
            var dan = new List<SMPrincipal> { new SMUser { LoginName = "dan@example.org", Name = "dan" } };
            var notesResource = new Resource(SharePointSiteObject.List) { Url = notes.RootFolderUrl, SiteUrl = _root.Url };
            Assert.True(await _manager.GrantPermission(_connection, _root.Url, dan, edit, true, new SMOptions { CanIncludeItems = true }, notesResource));
            Assert.True(await _manager.GrantPermission(_connection, _root.Url, dan, edit, true, new SMOptions(), new Resource(SharePointSiteObject.List) { Url = closed.RootFolderUrl, SiteUrl = _root.Url }));
            Assert.True(await _manager.RemovePermissions(_connection, new List<SMResource> { new SMResource { Url = notes.RootFolderUrl, SiteUrl = _root.Url, SPSiteObject = SharePointSiteObject.List } },
                dan, edit, false, new SMOptions { CanIncludeLists = true, CanIncludeItems = true }));
            Assert.Equal(("ann@example.org bob@example.org", "bob@example.org dan@example.org", ""), (Holders(notes.RoleAssignments), Holders(closed.RoleAssignments), Holders(item.RoleAssignments)));
            // The list's report row carries the list's title and URL.
            var row = _run.MigrationConfig.SMReportItems.Last();
            Assert.Equal(("dan", "Notes", _sp.BaseUrl + notes.RootFolderUrl), (row.Title, row.Resource.Title, row.Resource.Url));
        }

        // The grant dialog's picker, on the screen's site tree, finds a user, a group and a guest by
        // name; a guest picked forces the invitation on; Share gives them the level on the site and on a list,
        // and the invitation with the dialog's text goes to each person (a group has no address), only when asked.
        [Fact]
        public async Task GrantPickerFindsUsersAndGroupsByName()
        {
            _sp.AddUser("i:0#.f|membership|jane.doe@contoso.com", "Jane Doe", "jane.doe@contoso.com");
            _sp.AddGroup("Team Leads");
            _sp.AddUser("i:0#.f|membership|gina_mail.test#ext#@contoso.onmicrosoft.com", "Gina Guest", "gina@mail.test");
            var docs = _root.AddList("Docs", "Docs", true);
            var factory = SiteMangementViewModel.NewRun(_container, _connection);
            var tree = new SiteTreeViewModel(factory, new EventAggregator(), _connection, new SiteExplorerBase { MigrationBaseFactory = factory, MigrationConfig = factory.MigrationConfig });
            await Until(() => tree.SelectedResourceNodes.Count > 0 && !tree.IsBusy);
            var grant = new GrantPermissionViewModel(factory, new EventAggregator(), new GrantVMContext { Resources = new List<ResourceNode> { new ResourceNode(tree.CurrentWeb) },
                Connection = _connection, SiteTreeViewModel = tree, WhereGrantPermissionVMFrom = GrantPermissionVMFrom.SiteOrListPermissionsVM });
            var picker = grant.UsersPicker;
            foreach (var name in new[] { "Jane", "Team", "gina" })
            {
                picker.SMPrincipals = null;
                picker.SearchText = name;
                await Until(() => picker.SMPrincipals != null && !picker.IsFetchingData);
                picker.SelectedItem = Assert.Single(picker.SMPrincipals);
                grant.SelectedUserChanged();
            }
            Assert.Equal((true, false), (grant.CanSendEmail, grant.CanEnableEmail));

            var smtp = SimpleSmtpServer.Start();
            (MailSettings.Host, MailSettings.Port) = ("127.0.0.1", smtp.Configuration.Port);
            grant.EmailContent = "Welcome to the site";
            var edit = new List<SMPermissionLevel> { new SMPermissionLevel { Name = "Edit" } };
            Assert.True(await _manager.GrantPermission(_connection, _root.Url, picker.SelectedItems.ToList(), edit, true,
                new SMOptions { CanSendEmail = grant.CanSendEmail, EmailContent = grant.EmailContent }, null));
            var list = (await _manager.GetLists(_connection, _root.Url)).Single(l => l.Id == docs.Id).ToResource();
            Assert.True(await _manager.GrantPermission(_connection, _root.Url, picker.SelectedItems.ToList(), edit, true, new SMOptions(), list));
            smtp.Stop();
            Assert.Equal(new[] { "gina@mail.test", "jane.doe@contoso.com" }, smtp.ReceivedEmail.Select(m => m.ToAddresses.Single().Address).OrderBy(a => a));
            Assert.All(smtp.ReceivedEmail, m => Assert.Contains("Welcome to the site", m.Data));
            foreach (var assignments in new[] { _root.RoleAssignments, docs.RoleAssignments })
                Assert.Equal(new[] { "Jane Doe", "Team Leads", "Gina Guest" }, assignments.Where(a => a.Roles.Contains("Edit")).Select(a => a.Principal.Title));
        }

        private static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                await Task.Delay(50);
        }

        // Names already taken are refused with an error the dialog may go on from.
        [Fact]
        public async Task TakenNamesAreRefused()
        {
            await _manager.CreateGroup(_connection, _root.Url, new SMGroup { Name = "Editors" }, null);
            var ex = await Assert.ThrowsAsync<SMException>(() => _manager.CreateGroup(_connection, _root.Url, new SMGroup { Name = "editors" }, null));
            Assert.True(ex.CanProceed);

            var level = await _manager.AddPermissionLevel(_connection, _root.Url, new SMPermissionLevel { Name = "Reviewer" }, (await _manager.GetBasePermissions()).Take(2).ToList());
            Assert.Contains("Reviewer", _root.RoleDefinitions);
            await Assert.ThrowsAsync<SMException>(() => _manager.AddPermissionLevel(_connection, _root.Url, level, null));
        }
    }
}

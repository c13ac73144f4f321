using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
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
    /// The grant permissions dialog's choices (a site's groups and levels), granting through a
    /// group, creating a group and a permission level, against the SharePoint stand-in.
    /// </summary>
    public class GrantAndGroupsTests : IDisposable
    {
        private static int _port = 7600;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly Connection _connection;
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
            _manager = SiteMangementViewModel.NewRun(_container, _connection).GetInstance<ISecurityManager>();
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

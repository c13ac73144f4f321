/*
 * Runs migration services resolved from an Autofac factory against a local SharePoint server and a
 * local Alfresco server, with fresh instances of both for each test. The constructor builds a
 * MigrationConfigPackage with /sites/hr as its destination and registers it in a lifetime scope,
 * so the factory and every service it hands out share that config. It also looks up the library's
 * list object once, and tests pass that list with the config's connection to each call. Files
 * reach the library through SKCloudCalls uploads. Results are checked both through the services
 * and on the server's own list and item objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlfrescoHost;
using Autofac;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Services
{
    /// <summary>
    /// The migration services as a run gets them from its factory, working against the SharePoint
    /// and Alfresco stand-ins started at this machine's addresses.
    /// </summary>
    public class MigrationServicesTests : IDisposable
    {
        /// <summary>
        /// Each constructor takes two ports from this shared counter, the first for SharePoint and
        /// the next for Alfresco; the first instance gets 6602 and 6603.
        /// </summary>
        private static int _port = 6600;
        private readonly SharePointServer _sp;
        private readonly AlfrescoServer _alfresco;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        private readonly SPList _library;
        private readonly SKListOrLibrary _destList;

        public MigrationServicesTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            _sp.AddWeb("/sites/hr", "HR");
            _library = _sp.FindWeb("/sites/hr").AddList("Documents", "Shared Documents", true);
            // Minor versions are on, so the first upload counts as a minor version and a plain
            // check-in adds another; the check-in test depends on this.
            _library.EnableMinorVersions = true;
            _alfresco = AlfrescoServer.Start($"http://127.0.0.1:{port + 1}/alfresco");

            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Alfresco,
                Logger = new SKLogger(Guid.NewGuid()),
                DestinationConnection = new Connection { SiteUrl = _sp.BaseUrl + "/sites/hr", RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                AlfrescoConnection = new AlfrescoConnection { SiteUrl = _alfresco.BaseUrl }
            };
            // Because the config is registered as an instance in a child scope, the factory
            // resolved there and the services it creates all work with this same package.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
            // A constructor cannot await, so the lookup blocks on Result; the helper is disposed,
            // but the list it returned is kept for this instance's tests.
            using (var listHelper = _factory.GetInstance<ISKListHelper>())
                _destList = listHelper.GetListById(_library.Id, _config.DestinationConnection, _config.DestinationConnection.SiteUrl).Result;
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            _alfresco.Stop();
        }

        /// <summary>
        /// The upload goes straight through SKCloudCalls with the two trailing arguments null, and
        /// the path is relative to the list's site.
        /// </summary>
        private string Upload(string path, string content)
        {
            using (var cloud = new SKCloudCalls(_config.DestinationConnection, _config))
                return cloud.UploadFile(_destList.SiteUrl, path, new System.IO.MemoryStream(Encoding.UTF8.GetBytes(content)), null, null);
        }

        // Check-in numbering (major * 512 + minor): a major check-in adds the next major version,
        // an overwrite replaces the current one, a plain one adds a minor version.
        [Fact]
        public async Task CheckInAddsOrOverwritesVersions()
        {
            Assert.Equal(string.Empty, Upload("/Shared Documents/a.txt", "first"));
            using var fileHelper = _factory.GetInstance<ISKListFileHelper>();
            using var fileMigrator = _factory.GetInstance<ISKListFileMigrator>();
            var author = new List<SKListItemFieldInfo> { new SKListItemFieldInfo("Editor", "User", "User", "jane@example.org") };
            // Each round checks the file out, checks it in with comment "c", the given overwrite
            // and major flags and the Editor value, and then reads the item's version number;
            // Item1 of the check-in must be true.
            async Task<int> CheckIn(bool overwrite, bool major)
            {
                Assert.True(await fileHelper.CheckOutFile(_config.DestinationConnection, _destList.SiteUrl, "/Shared Documents/a.txt", _destList));
                Assert.True((await fileHelper.CheckInFile(_config.DestinationConnection, _destList.SiteUrl, "/Shared Documents/a.txt", "c", overwrite, author, major, _destList)).Item1);
                return await fileMigrator.GetListItemVersion(_config.DestinationConnection, _destList.SiteUrl, "/Shared Documents/a.txt", _destList);
            }

            // Traced with major * 512 + minor: the upload gives 1 (0.1), an overwriting minor
            // check-in stays at 1, an overwriting major one gives 512 (1.0), and a plain minor one
            // then gives 513 (1.1).
            Assert.Equal(1, await fileMigrator.GetListItemVersion(_config.DestinationConnection, _destList.SiteUrl, "/Shared Documents/a.txt", _destList));
            Assert.Equal(1, await CheckIn(true, false));
            Assert.Equal(512, await CheckIn(true, true));
            Assert.Equal(513, await CheckIn(false, false));
            // The Editor value passed in with the check-ins is what the list item now holds.
            Assert.Equal("jane@example.org", _library.GetItemByUrl("/sites/hr/Shared Documents/a.txt").Values["Editor"]);
        }

        // Permissions: the item stops inheriting, principals get their levels; a level the web
        // lacks is left out.
        [Fact]
        public async Task ItemPermissionsAreGranted()
        {
            Upload("/Shared Documents/d.txt", "d");
            var item = _library.GetItemByUrl("/sites/hr/Shared Documents/d.txt");
            using var permissionMigrator = _factory.GetInstance<ISKPermissionMigrator>();
            // Levels are a comma-separated string per principal; jane asks for Read and
            // Coordinator, and the web has no Coordinator, so she is granted only Read.
            await permissionMigrator.MigrateItemPermission(_destList, new List<PermissionInfo>
            {
                new PermissionInfo { LoginName = "hr_team", PrincipalType = PrincipalType.Group, PermissionLevels = "Full Control" },
                new PermissionInfo { LoginName = "jane", PrincipalType = PrincipalType.User, PermissionLevels = "Read,Coordinator" }
            }, item.Id, "d.txt", null, null, false);

            Assert.True(item.HasUniqueRoleAssignments);
            Assert.Equal(new[] { "Full Control" }, item.RoleAssignments.Single(r => r.Principal.IsGroup).Roles);
            Assert.Equal(new[] { "Read" }, item.RoleAssignments.Single(r => r.Principal.LoginName == "jane").Roles);
        }

        // Alfresco versions come newest first, numbered major * 512 + minor; all but the current
        // one carry the "?versionNumber=" marker.
        [Fact]
        public async Task AlfrescoVersionsAreNumberedLikeSharePoint()
        {
            // Content "1" is version 1.0, the false AddVersion adds 1.1 and the true one adds 2.0,
            // which read newest first as 1024, 513 and 512.
            var file = _alfresco.AddContent(_alfresco.CompanyHome, "e.txt", "text/plain", Encoding.UTF8.GetBytes("1"));
            _alfresco.AddVersion(file, Encoding.UTF8.GetBytes("2"), false);
            _alfresco.AddVersion(file, Encoding.UTF8.GetBytes("3"), true);
            using var alfrescoService = _factory.GetInstance<IAlfrescoService>();
            var versions = await alfrescoService.GetNodeVersions(ActionType.Migrate, _alfresco.BaseUrl, file.Id);

            Assert.Equal(new[] { 1024, 513, 512 }, versions.Select(v => v.VersionNumber));
            Assert.DoesNotContain("?versionNumber=", versions[0].FileUrl);
            // Only older versions carry the marker, and 1.1 is also the label GetFileContent takes
            // below, which returns that version's content "2".
            Assert.EndsWith("?versionNumber=1.1", versions[1].FileUrl);
            using var reader = new System.IO.StreamReader(await alfrescoService.GetFileContent(_alfresco.BaseUrl, file.Id, "1.1"));
            Assert.Equal("2", reader.ReadToEnd());
        }

        // An update of a row reported anew (same source id and path) replaces the earlier row.
        [Fact]
        public void ReportRowUpdateReplacesTheRowOfTheSameSource()
        {
            // The first call adds the row, and the second, with the same SourceObjectId and
            // SourcePath and SaveMode.UPDATE, replaces it, so one row remains with the Failed
            // status.
            _config.NotifyItemTransferred(new TransferredItem { Title = "f", SourceObjectId = "1", SourcePath = "a/f" });
            _config.NotifyItemTransferred(new TransferredItem { Title = "f", SourceObjectId = "1", SourcePath = "a/f", Status = ItemMigrationStatus.Failed }, SaveMode.UPDATE);

            Assert.Equal(ItemMigrationStatus.Failed, _config.ReportItems.Single().Status);
        }
    }
}

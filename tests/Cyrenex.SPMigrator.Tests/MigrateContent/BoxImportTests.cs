/*
 * Drives a Box-to-SharePoint import end to end against a local Box server and a local SharePoint
 * server. A test seeds Box, lists items through BoxService as the screen would, turns them into
 * SKCloudItemInfo rows and hands them to Import. Import builds a copy-mode config, resolves the
 * cloud importer from a lifetime scope carrying that config, and runs it into the library. The
 * assertions then read the SharePoint server's library items, sharing links and role assignments.
 * The constructor points the static Box settings at this test object's Box server so that Box
 * calls go there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CloudStorageHost;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.Box;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The Box import screen's job: Box folders and files listed by the Box service, imported into a library.</summary>
    public class BoxImportTests : IDisposable
    {
        /// <summary>
        /// Each test object takes two consecutive ports with one Interlocked.Add: the first gets
        /// 17342 for Box and 17343 for SharePoint, the next 17344 and 17345.
        /// </summary>
        private static int _port = 17340;
        private readonly BoxServer _box;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly SPList _library;

        public BoxImportTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _box = BoxServer.Start($"http://127.0.0.1:{port}");
            _sp = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // CloudConfig.BoxConfig is reached through the type, so this is shared state: each
            // test object rewrites both the API and the auth base URLs to its own Box server.
            CloudConfig.BoxConfig.ApiBaseUrl = CloudConfig.BoxConfig.AuthBaseUrl = _box.BaseUrl;
            // The library is added to the server's first web, the one CurrentDestinationWeb names
            // in Import.
            _library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            _box.Stop();
        }

        // As the screen runs the copy the options dialog confirmed (its permission level mappings on the run's config).
        private async Task<MigrationConfigPackage> Import(List<SKCloudItemInfo> items, BoxService service, ContentMigrationTemplateMessage template, List<SKPermission> levelMappings = null)
        {
            // PermisssionLevelMappings stays null unless the caller passes mappings.
            var config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.BoxImport,
                ActionType = ActionType.Copy,
                Logger = new SKLogger(Guid.NewGuid()),
                DestinationConnection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentDestinationWeb = new SKWebInfo(_sp.BaseUrl + "/", "Root", _sp.Webs[0].Id.ToString()),
                PermisssionLevelMappings = levelMappings
            };
            config.InitializeReport();
            // The config is registered in a new lifetime scope, so the factory resolved from it
            // and the importer it hands out work with this run's config; the importer is disposed
            // once the run returns.
            var factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
            using (var import = factory.GetInstance<ISKCloudToSPImport>())
                await import.StartImportFromCloudToSp(items, CloudStorage.Box, new Resource(SharePointSiteObject.Library) { ID = _library.Id.ToString() }, _sp.BaseUrl,
                    new ImportCopyOptionsMessage(), template, new CloudStorageServices { BoxService = service });
            return config;
        }

        // A plain (non-admin) user's folder and file are copied; the file is downloaded as the user the listing ran as.
        [Fact]
        public async Task PlainUsersBoxFolderIsImportedIntoLibrary()
        {
            // AddUser returns the new user's id, which then owns a folder created under id 0, the
            // root the listing starts from.
            string ann = _box.AddUser("Ann", "ann@example.com");
            string reports = _box.AddFolder("0", "Reports", ann);
            _box.AddFile(reports, "q1.txt", ann, Encoding.UTF8.GetBytes("quarter"));

            // As the screen builds its hierarchy: each folder's children listed, titles and paths laid out.
            var service = new BoxService { BoxToken = new CloudToken { AccessToken = _box.IssueToken(ann) } };
            // The token is issued for Ann, so the listing runs as her; Single requires the root to
            // hold exactly one folder and that folder one file.
            var folder = service.GetFolderItems(new BoxItem { Id = "0" }).Single();
            var file = service.GetFolderItems(folder).Single();
            // Rows are linked by ID and ParentId: d is the folder's root row and the file names it
            // as parent. AdditionalInfo carries the AsUserId from the listing, the user the file
            // is downloaded as.
            var items = new List<SKCloudItemInfo>
            {
                new SKCloudItemInfo { ID = "d", ItemId = folder.Id, Name = "Reports", Url = "/Reports", AbsoluteUrl = "/Reports", Type = SharePointSiteObject.BoxFolder,
                    ItemsCount = 1, OwnedById = folder.Owned_By?.Id, AdditionalInfo = folder.AsUserId, IsRootItem = true },
                new SKCloudItemInfo { ID = "f", ParentId = "d", ItemId = file.Id, Name = "q1.txt", NameWithOutExtension = "q1", Extension = ".txt", SourceItemTitle = "q1.txt",
                    Url = "/Reports/q1.txt", AbsoluteUrl = "/Reports/q1.txt", Type = SharePointSiteObject.BoxFile, Size = file.Size, OwnedById = file.Owned_By?.Id, AdditionalInfo = file.AsUserId }
            };

            // A default SilentModeActionBehaviour and no level mappings give a plain copy.
            await Import(items, service, new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour() });

            // The folder lands under the library's Shared Documents root and the file keeps its
            // bytes, read back as UTF-8.
            Assert.True(_library.GetItemByUrl("/Shared Documents/Reports").IsFolder);
            Assert.Equal("quarter", Encoding.UTF8.GetString(_library.GetItemByUrl("/Shared Documents/Reports/q1.txt").File.Content));
        }

        // The dialog's shared-link options and permission level mappings: a file's open, password-protected edit link becomes
        // the item's link with the default password, and the chosen site group gets the mapped level of an edit link.
        [Fact]
        public async Task SharedLinkAndPermissionLevelMappingsReachImportedFile()
        {
            string ann = _box.AddUser("Ann", "ann@example.com");
            // Here the file sits directly in the Box root with no folder row, so its own row is
            // marked IsRootItem.
            _box.AddFile("0", "q1.txt", ann, Encoding.UTF8.GetBytes("quarter"));
            var service = new BoxService { BoxToken = new CloudToken { AccessToken = _box.IssueToken(ann) } };
            var file = service.GetFolderItems(new BoxItem { Id = "0" }).Single();
            var web = _sp.Webs[0];
            // The web gets a member group, which SelectedBoxGroupType.Members picks as the
            // principal to grant rights to.
            web.AssociatedMemberGroup = _sp.AddGroup("Team Members");
            var items = new List<SKCloudItemInfo>
            {
                new SKCloudItemInfo { ID = "f", ItemId = file.Id, Name = "q1.txt", Extension = ".txt", Url = "/q1.txt", AbsoluteUrl = "/q1.txt", Type = SharePointSiteObject.BoxFile,
                    Size = file.Size, AdditionalInfo = file.AsUserId, IsRootItem = true,
                    SharingLink = new SKSharingLink { LinkKind = SharingLinkKind.AnonymousEdit, AllowsAnonymousAccess = true, IsActive = true, CanUpdatePassword = true } }
            };
            // Unique permissions and both sharing-link switches are on, with a default password
            // for the link.
            var template = new ContentMigrationTemplateMessage
            {
                SilentModeActionBehaviour = new SilentModeActionBehaviour(), IsUniquePermissions = true, CanConsiderSharingLinks = true,
                CanConsiderExternalSharingLinks = true, SharingLinkDefaultPassword = "s3cret", SelectedBoxGroupType = SPGroupType.Members
            };

            // The Edit level maps to Contribute, the level the member group is expected to receive
            // for the edit link.
            await Import(items, service, template, new List<SKPermission> { new SKPermission { Name = "Edit", MappedPermissionLevel = "Contribute" } });

            var link = web.SharingLinks.Single(l => l.ItemUrl == "/Shared Documents/q1.txt");
            // The link is found by the item's server-relative URL and must keep its kind, count as
            // an edit link and carry the default password.
            Assert.Equal(("AnonymousEdit", true, "s3cret"), (link.LinkKind, link.IsEditLink, link.Password));
            // The member group has one assignment on the file, holding only the mapped Contribute
            // level.
            var assignment = _library.GetItemByUrl("/Shared Documents/q1.txt").RoleAssignments.Single(r => r.Principal == web.AssociatedMemberGroup);
            Assert.Equal(new[] { "Contribute" }, assignment.Roles);
        }
    }
}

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
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The Box import screen's job (A3): Box folders and files listed by the Box service, imported into a library.</summary>
    public class BoxImportTests
    {
        private static int _port = 17340;

        // A plain (non-admin) user's folder and file are copied; the file is downloaded as the user the listing ran as.
        [Fact]
        public async Task PlainUsersBoxFolderIsImportedIntoLibrary()
        {
            int port = Interlocked.Add(ref _port, 2);
            var box = BoxServer.Start($"http://127.0.0.1:{port}");
            var sp = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            var container = builder.Build();
            try
            {
                CloudConfig.BoxConfig.ApiBaseUrl = CloudConfig.BoxConfig.AuthBaseUrl = box.BaseUrl;
                string ann = box.AddUser("Ann", "ann@example.com");
                string reports = box.AddFolder("0", "Reports", ann);
                box.AddFile(reports, "q1.txt", ann, Encoding.UTF8.GetBytes("quarter"));
                var library = sp.Webs[0].AddList("Documents", "Shared Documents", true);

                // As the screen builds its hierarchy: each folder's children listed, titles and paths laid out.
                var service = new BoxService { BoxToken = new CloudToken { AccessToken = box.IssueToken(ann) } };
                var folder = service.GetFolderItems(new BoxItem { Id = "0" }).Single();
                var file = service.GetFolderItems(folder).Single();
                var items = new List<SKCloudItemInfo>
                {
                    new SKCloudItemInfo { ID = "d", ItemId = folder.Id, Name = "Reports", Url = "/Reports", AbsoluteUrl = "/Reports", Type = SharePointSiteObject.BoxFolder,
                        ItemsCount = 1, OwnedById = folder.Owned_By?.Id, AdditionalInfo = folder.AsUserId, IsRootItem = true },
                    new SKCloudItemInfo { ID = "f", ParentId = "d", ItemId = file.Id, Name = "q1.txt", NameWithOutExtension = "q1", Extension = ".txt", SourceItemTitle = "q1.txt",
                        Url = "/Reports/q1.txt", AbsoluteUrl = "/Reports/q1.txt", Type = SharePointSiteObject.BoxFile, Size = file.Size, OwnedById = file.Owned_By?.Id, AdditionalInfo = file.AsUserId }
                };

                var config = new MigrationConfigPackage
                {
                    MigrationModule = MigrationModule.BoxImport,
                    ActionType = ActionType.Copy,
                    Logger = new SKLogger(Guid.NewGuid()),
                    DestinationConnection = new Connection { SiteUrl = sp.BaseUrl, RootSiteUrl = sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                    CurrentDestinationWeb = new SKWebInfo(sp.BaseUrl + "/", "Root", sp.Webs[0].Id.ToString())
                };
                config.InitializeReport();
                var factory = container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
                using (var import = factory.GetInstance<ISKCloudToSPImport>())
                    await import.StartImportFromCloudToSp(items, CloudStorage.Box, new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() }, sp.BaseUrl,
                        new ImportCopyOptionsMessage(), new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour() },
                        new CloudStorageServices { BoxService = service });

                Assert.True(library.GetItemByUrl("/Shared Documents/Reports").IsFolder);
                Assert.Equal("quarter", Encoding.UTF8.GetString(library.GetItemByUrl("/Shared Documents/Reports/q1.txt").File.Content));
            }
            finally
            {
                container.Dispose();
                sp.Stop();
                box.Stop();
            }
        }
    }
}

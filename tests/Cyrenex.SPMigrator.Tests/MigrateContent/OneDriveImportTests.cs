/*
 * Runs the OneDrive import and then the cloud post-migration check against a local Graph server
 * and a local SharePoint server. It seeds one folder holding one text file in the signed-in user's
 * drive. It lists the folder and the file through OneDriveService and lays them out as parent and
 * child rows. The copy and the post-check each use their own config, built by a local helper, so
 * each action's report holds only its own rows. The static OneDrive API base URL is swapped for
 * the run and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using GraphHost;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The OneDrive import screen's job: a drive folder with its files imported into a library, then post-checked.</summary>
    public class OneDriveImportTests
    {
        /// <summary>
        /// Each run takes two ports: Graph on the first and SharePoint on the second, for example
        /// 22762 and 22763 on the first run.
        /// </summary>
        private static int _port = 22760;

        [Fact]
        public async Task FolderIsImportedWithItsFilesAndPassesPostCheck()
        {
            int port = Interlocked.Add(ref _port, 2);
            // The Graph base URL includes the /v1.0 segment, because the service's request paths
            // are appended directly to ApiBaseUrl.
            var graph = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            var sp = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            var container = builder.Build();
            string apiBase = CloudConfig.OneDriveConfig.ApiBaseUrl;
            try
            {
                CloudConfig.OneDriveConfig.ApiBaseUrl = graph.BaseUrl;
                // The drive items below are created under this user, so listings made as the
                // signed-in user see them.
                graph.SignedInUserId = (string)graph.AddUser("Me", "me@example.com")["id"];
                var reportsId = (string)graph.AddDriveItem(graph.SignedInUserId, null, "Reports")["id"];
                graph.AddDriveItem(graph.SignedInUserId, reportsId, "kpi.txt", Encoding.UTF8.GetBytes("kpi"));
                var library = sp.Webs[0].AddList("ODLib", "ODLib", true);

                // As the screen lays the selection out (CreateFileFolderHierarchy): a folder typed Folder, its files File.
                var service = new OneDriveService { OneDriveToken = new CloudToken { AccessToken = "t", ExpiresOn = DateTime.Now.AddHours(1) } };
                // The first listing, with no parent, returns the one folder. Listing that folder
                // returns its one file.
                var folder = (await service.GetFolderItemsAsync(null, false)).Items.Single();
                var file = (await service.GetFolderItemsAsync(folder, false)).Items.Single();
                // The file row's ParentId "d" matches the folder row's ID, which nests the file
                // under the folder. ItemsCount 1 on the folder matches that one child.
                var items = new List<SKCloudItemInfo>
                {
                    new SKCloudItemInfo { ID = "d", ItemId = folder.Id, Name = "Reports", SourceItemTitle = "Reports", Url = "/Reports", AbsoluteUrl = "/Reports",
                        FullUrl = folder.DownloadUrl, Type = SharePointSiteObject.Folder, ItemsCount = 1 },
                    new SKCloudItemInfo { ID = "f", ParentId = "d", ItemId = file.Id, Name = "kpi.txt", NameWithOutExtension = "kpi", Extension = ".txt", SourceItemTitle = "kpi.txt",
                        Url = "/Reports/kpi.txt", AbsoluteUrl = "/Reports/kpi.txt", FullUrl = file.DownloadUrl, Type = SharePointSiteObject.File, Size = file.Size }
                };
                var target = new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() };
                var template = new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour() };
                var services = new CloudStorageServices { OneDriveService = service };

                // A fresh config per action keeps the copy's report rows out of the post-check's
                // rows, so the final count sees only the check.
                MigrationConfigPackage Run(ActionType action)
                {
                    var config = new MigrationConfigPackage
                    {
                        MigrationModule = MigrationModule.OneDrive,
                        ActionType = action,
                        Logger = new SKLogger(Guid.NewGuid()),
                        DestinationConnection = new Connection { SiteUrl = sp.BaseUrl, RootSiteUrl = sp.BaseUrl, SPVersion = SharePointVersion.O365 }
                    };
                    config.InitializeReport();
                    return config;
                }
                // Each config gets its own lifetime scope, so components resolved for the copy
                // never see the post-check's config.
                IMigrationBaseFactory Factory(MigrationConfigPackage config) => container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();

                var copy = Run(ActionType.CopyEverythingToSp);
                // The using block disposes the importer before the results are inspected.
                using (var import = Factory(copy).GetInstance<ISKCloudToSPImport>())
                    await import.StartImportFromCloudToSp(items, CloudStorage.OneDrive, target, sp.BaseUrl, new ImportCopyOptionsMessage(), template, services);
                // The library's URL is "ODLib", so the folder lands at /ODLib/Reports and the file
                // at /ODLib/Reports/kpi.txt.
                Assert.True(library.GetItemByUrl("/ODLib/Reports").IsFolder);
                Assert.Equal("kpi", Encoding.UTF8.GetString(library.GetItemByUrl("/ODLib/Reports/kpi.txt").File.Content));

                var post = Run(ActionType.PostMigrationChecks);
                using (var check = Factory(post).GetInstance<ISKColudPostMigrator>())
                    await check.StartCloudPostMigration(items, target, sp.BaseUrl, new ImportCopyOptionsMessage(), template, services);
                // Two Success rows match the two selected items, the folder and the file.
                Assert.Equal(2, post.ReportItems.Count(r => r.Status == ItemMigrationStatus.Success));
            }
            finally
            {
                // The base URL is restored before the servers stop, so later tests do not target a
                // server that is gone.
                CloudConfig.OneDriveConfig.ApiBaseUrl = apiBase;
                container.Dispose();
                sp.Stop();
                graph.Stop();
            }
        }
    }
}

/*
 * Imports one Google-native document from a local Google Drive server into a local SharePoint
 * library and checks the result. The Drive listing supplies the item's title, MIME type, owner and
 * last modifier. The test builds the same SKCloudItemInfo row the import screen would build from
 * them. A container-built importer then runs with the shared GoogleDriveService. The test asserts
 * the stored file holds the exported bytes and keeps Author and Editor. The static Drive API base
 * URL is pointed at the local server for the run and restored afterwards.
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
using Cyrenex.SPMigrator.Services.Cloud.GoogleDrive;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Newtonsoft.Json.Linq;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The Google Drive import: Google's own documents have no binary content and are exported to Office formats; an item keeps its owner and its last modifier.</summary>
    public class GoogleDriveImportTests
    {
        /// <summary>
        /// Each test run reserves two consecutive ports by adding 2, so the first run gets 22702
        /// for Drive and 22703 for SharePoint.
        /// </summary>
        private static int _port = 22700;

        [Fact]
        public async Task NativeDocIsImportedAsDocxWithItsExportedContent()
        {
            int port = Interlocked.Add(ref _port, 2);
            var drive = GoogleDriveServer.Start($"http://127.0.0.1:{port}");
            var sp = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            var container = builder.Build();
            string apiBase = CloudConfig.GoogleDriveConfig.ApiBaseUrl;
            try
            {
                // ApiBaseUrl is static configuration. It is restored in the finally block, so
                // later tests do not call this run's server after it stops.
                CloudConfig.GoogleDriveConfig.ApiBaseUrl = drive.BaseUrl;
                const string docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                // Marta owns the document and shared it with the account (Admin), which changed it last.
                drive.About["name"] = "Admin";
                // The document has no binary content of its own, only the Google Docs MIME type,
                // so the import has to go through the export path.
                string id = drive.Add("root", "Plan v1.2", null, new JObject { ["displayName"] = "Marta", ["emailAddress"] = "marta@example.com" }, "application/vnd.google-apps.document");
                // Exports are keyed by document id, then by target MIME type, so only an export
                // request in the Word format gets these bytes.
                drive.Exports[id] = new Dictionary<string, byte[]> { [docx] = Encoding.UTF8.GetBytes("exported plan") };
                var library = sp.Webs[0].AddList("Documents", "Shared Documents", true);

                // As the screen lays the item out: the whole title with the export format's extension, the MIME type kept for the download.
                var service = new GoogleDriveService { Token = new CloudToken { AccessToken = drive.IssueToken("u1") } };
                // Listing with no parent returns the single document added under root. Single
                // fails the test if there is none or more than one.
                var doc = service.GetFolderItems(null, false).Items.Single();
                // The title "Plan v1.2" already contains a dot, so the name is the whole title
                // plus the export extension, "Plan v1.2.docx". Splitting at the last dot would cut
                // "v1.2".
                string name = doc.Title + GoogleDriveService.ExportExtension(doc.MimeType);
                var items = new List<SKCloudItemInfo>
                {
                    new SKCloudItemInfo { ID = "f", ItemId = doc.Id, Name = name, NameWithOutExtension = doc.Title, Extension = ".docx", SourceItemTitle = doc.Title,
                        Url = "/" + name, AbsoluteUrl = "/" + doc.Title, Type = SharePointSiteObject.GoogleDriveFile, AdditionalInfo = doc.MimeType, IsRootItem = true,
                        Author = doc.OwnerNames.FirstOrDefault(), Editor = doc.LastModifyingUserName }
                };

                // The config must carry the destination web, because the importer reads its target
                // site from it rather than from the call's arguments.
                var config = new MigrationConfigPackage
                {
                    MigrationModule = MigrationModule.GoogleDriveToO365,
                    ActionType = ActionType.Copy,
                    Logger = new SKLogger(Guid.NewGuid()),
                    DestinationConnection = new Connection { SiteUrl = sp.BaseUrl, RootSiteUrl = sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                    CurrentDestinationWeb = new SKWebInfo(sp.BaseUrl + "/", "Root", sp.Webs[0].Id.ToString())
                };
                config.InitializeReport();
                // A child lifetime scope registers this config instance, so every component the
                // factory creates shares it and writes its report rows there.
                var factory = container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
                using (var import = factory.GetInstance<ISKCloudToSPImport>())
                    await import.StartImportFromCloudToSp(items, CloudStorage.GoogleDrive, new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() }, sp.BaseUrl,
                        new ImportCopyOptionsMessage(), new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour() },
                        new CloudStorageServices { GoogleDriveService = service });

                // The expected URL is the library folder plus the name built above, which shows
                // the extension was kept on upload.
                var imported = library.GetItemByUrl("/Shared Documents/Plan v1.2.docx");
                Assert.Equal("exported plan", Encoding.UTF8.GetString(imported.File.Content));
                // The null-conditional yields null for a principal that cannot be resolved, so a
                // missing user fails the tuple comparison instead of throwing.
                Assert.Equal(("Marta", "Admin"), (sp.ResolvePrincipal(imported.Values["Author"], false)?.Title, sp.ResolvePrincipal(imported.Values["Editor"], false)?.Title));
            }
            finally
            {
                // Cleanup runs even when an assertion fails: the config is restored first, then
                // the container is disposed, then both servers stop.
                CloudConfig.GoogleDriveConfig.ApiBaseUrl = apiBase;
                container.Dispose();
                sp.Stop();
                drive.Stop();
            }
        }
    }
}

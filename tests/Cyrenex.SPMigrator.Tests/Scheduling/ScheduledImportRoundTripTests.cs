/*
 * Checks that an import's run config and copy options survive being stored as a scheduled job and
 * read back, and that the stored options still drive a file-system import. Each instance builds
 * its own Autofac container from MigrationServicesModule, a temp folder holding one text file, and
 * a SharePointServer on a fresh local port; Dispose releases all three. The test writes the config
 * with Json.NET and the options with SerializationHelper into a ScheduledItem, saves it through
 * MigrationHistoryManager in the temp folder, then reads it back. It then builds a new config from
 * the saved connection and web, and imports the file with ISKFileSystemToSPImporter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Newtonsoft.Json;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Scheduling
{
    /// <summary>
    /// A file system import scheduled from its screen: the run config as MigrationBaseScreen builds it and
    /// the copy options are saved as ImportViewModel.ScheduleMigration saves them, read back as the scheduled run
    /// reads them (ScheduledBaseScreen.ScheduledItem, StartImport) and run.
    /// </summary>
    public class ScheduledImportRoundTripTests : IDisposable
    {
        /// <summary>
        /// Shared by every instance of this class. Interlocked.Increment gives each instance its
        /// own port even when instances are built concurrently.
        /// </summary>
        private static int _port = 25960;
        /// <summary>
        /// The counter is incremented before use, so the first instance listens on 25961, the next
        /// on 25962.
        /// </summary>
        private readonly SharePointServer _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a separate
        /// folder. The folder holds both the source file and the scheduled-job store.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sched-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;

        public ScheduledImportRoundTripTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            Directory.CreateDirectory(_root);
            // "lease" is five bytes, which is the Size given to the file node below.
            File.WriteAllText(Path.Combine(_root, "lease.txt"), "lease");
        }

        /// <summary>
        /// The recursive delete also removes the job store files that MigrationHistoryManager wrote
        /// under the folder.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// A notifier that ignores progress and caught exceptions, so the config carries a notifier
        /// the way a screen-built one does.
        /// </summary>
        private class Screen : Helper.Notification.INotifier
        {
            public void NotifyProgress(string message) { }
            public void MigrationExceptionCaught(GenericExceptionEventArgs e) { }
        }

        [Fact]
        public async Task ScreenBuiltConfigIsSavedReadBackAndRun()
        {
            var library = _sp.Webs[0].AddList("Contracts", "Contracts", true);
            var destination = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            var id = Guid.NewGuid();
            // The logger shares the config's Id, as in a config built by a screen.
            var config = new MigrationConfigPackage { Id = id, Logger = new SKLogger(id), Notifier = new Screen() };
            // ExternallyOwned registers the config in its own scope without Autofac disposing it
            // when that scope ends.
            config.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(config).AsSelf().ExternallyOwned());
            config.cts = new CancellationTokenSource();
            config.CancellationToken = config.cts.Token;
            config.MigrationModule = MigrationModule.ImportContent;
            config.DestinationConnection = destination;
            config.CurrentDestinationWeb = new SKWebInfo(_sp.BaseUrl + "/", "Root", _sp.Webs[0].Id.ToString());
            // Replace existing items, and map the "File" content type to "Contract". The final
            // assertion looks for the id given here.
            var options = new ContentMigrationTemplateMessage
            {
                SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = ItemExistsCopyBehaviour.ReplaceItem },
                ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>
                {
                    { new SKContentTypeBase { Name = "File" }, new SKContentTypeBase { Name = "Contract", Id = new SKContentTypeId("0x0101CC") } }
                }
            };
            var store = new MigrationHistoryManager(_root);
            // The config is stored as Json.NET text and the options as SerializationHelper text.
            // Each is read back with its matching reader: JsonConvert below and DeserializeTo in
            // the import call.
            var job = new ScheduledItem
            {
                Name = "contracts", MigrationModule = MigrationModule.ImportContent, MigrationStatus = ScheduledMigrationStatus.Pending,
                MigrationConfig = JsonConvert.SerializeObject(config), CopyOptions = SerializationHelper.Serialize(options)
            };
            await store.SaveScheduledItemAsync(job);

            // The job is read back by the Id it carries after saving, so the rest of the test runs
            // only on what the store returned.
            var stored = await store.GetScheduledItemAsync(job.Id);
            var saved = JsonConvert.DeserializeObject<MigrationConfigPackage>(stored.MigrationConfig);
            // Only the module, destination connection and destination web come from the stored
            // config. Scope, notifier and token are not set on this run.
            var run = new MigrationConfigPackage
            {
                Logger = new SKLogger(Guid.NewGuid()), MigrationModule = saved.MigrationModule,
                DestinationConnection = saved.DestinationConnection, CurrentDestinationWeb = saved.CurrentDestinationWeb
            };
            // The report is set up as a SharePoint migration session before the importer is
            // resolved from this run.
            run.InitializeReport(MigrationSessionType.SharePointMigration);
            // FullUrl points at the file on disk, and Url is the name the file takes in the
            // library.
            var file = new SKFileSystemTree { ID = "f", Name = "lease.txt", NameWithOutExtension = "lease", Url = "lease.txt", FullUrl = Path.Combine(_root, "lease.txt"), Size = 5, Type = SharePointSiteObject.FileSystemFile };
            // Registering the run in a child scope makes the factory's importer use this run
            // rather than any other config. The target Resource names the library only by its ID.
            using (var importer = _container.BeginLifetimeScope(b => b.RegisterInstance(run)).Resolve<IMigrationBaseFactory>().GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(new List<SKFileSystemTree> { file }, new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() },
                    _sp.BaseUrl, new ImportCopyOptionsMessage(), stored.CopyOptions.DeserializeTo<ContentMigrationTemplateMessage>());

            // The item path is the library's URL plus the file name. Finding the mapped content
            // type id there shows the options came through storage intact.
            Assert.Equal("0x0101CC", library.GetItemByUrl("/Contracts/lease.txt").Values["ContentTypeId"]);
        }
    }
}

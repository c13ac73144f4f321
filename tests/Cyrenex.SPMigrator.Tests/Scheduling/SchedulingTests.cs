using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlfrescoHost;
using Autofac;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Newtonsoft.Json;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Scheduling
{
    /// <summary>
    /// Scheduled jobs: when each kind runs next, and a due job run by the runner through the
    /// migration services into the SharePoint stand-in, its run kept in the local store.
    /// </summary>
    public class SchedulingTests : IDisposable
    {
        private static int _port = 7400;
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "sched-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }

        // Last run (or never) and the interval's settings give the next slot; none past EndsOn.
        [Theory]
        [InlineData(ScheduleInterval.None, null, null, "2024-03-10 09:00")]                          // one time: its date
        [InlineData(ScheduleInterval.None, "2024-03-10 09:00", null, null)]                          // one time, already ran
        [InlineData(ScheduleInterval.Hourly, "2024-03-10 10:05", "{\"Hours\":2}", "2024-03-10 11:00")] // every 2 h from 09:00
        [InlineData(ScheduleInterval.Daily, "2024-03-10 18:00", "{\"Time\":\"17:30:00\"}", "2024-03-11 17:30")]
        [InlineData(ScheduleInterval.Weekly, null, "{\"Time\":\"08:00:00\",\"Day\":1}", "2024-03-11 08:00")] // first Monday
        [InlineData(ScheduleInterval.Monthly, "2024-03-31 12:00", "{\"SchduleDate\":\"2024-01-31T12:00:00\"}", "2024-04-30 12:00")] // short month: its last day
        [InlineData(ScheduleInterval.Daily, "2024-12-31 17:30", "{\"Time\":\"17:30:00\"}", null)]   // next slot after EndsOn
        public void NextRunFollowsTheScheduleKind(ScheduleInterval interval, string lastRan, string config, string expected)
        {
            var item = new ScheduledItem
            {
                Id = 1,
                ScheduleInterval = interval,
                ScheduleConfig = config,
                ScheduledDate = DateTime.Parse("2024-03-10 09:00"),
                StartsFrom = DateTime.Parse("2024-03-10 09:00"),
                EndsOn = DateTime.Parse("2024-12-31 23:00"),
                LastRan = lastRan == null ? DateTime.MinValue : DateTime.Parse(lastRan)
            };

            Assert.Equal(expected == null ? (DateTime?)null : DateTime.Parse(expected), ScheduleRules.NextRun(item));
        }

        // A due one-time Alfresco job: the runner migrates its file into the library, completes the
        // job and records the run; a job that follows it becomes due only then.
        [Fact]
        public async Task DueJobIsRunAndItsRunRecorded()
        {
            int port = Interlocked.Add(ref _port, 2);
            var sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            var alfresco = AlfrescoServer.Start($"http://127.0.0.1:{port + 1}/alfresco");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            using var container = builder.Build();
            try
            {
                var library = sp.Webs[0].AddList("Documents", "Shared Documents", true);
                var folder = alfresco.AddFolder(alfresco.CompanyHome, "Reports");
                var file = alfresco.AddContent(folder, "plan.txt", "text/plain", Encoding.UTF8.GetBytes("v1"));
                var config = new MigrationConfigPackage
                {
                    DestinationConnection = new Connection { SiteUrl = sp.BaseUrl, RootSiteUrl = sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                    CurrentDestinationWeb = new SKWebInfo { SiteUrl = sp.BaseUrl, SiteName = "Root", WebId = sp.Webs[0].Id.ToString() },
                    AlfrescoConnection = new AlfrescoConnection { SiteUrl = alfresco.BaseUrl },
                    Template = new SKMigrationTemplate { ListCopyOption = new ListCopyOption(), SilentModeActionBehaviour = new SilentModeActionBehaviour() }
                };
                var store = new MigrationHistoryManager(_storeFolder);
                var now = DateTime.Now;
                var job = new ScheduledItem
                {
                    Name = "Reports",
                    MigrationModule = MigrationModule.Alfresco,
                    MigrationStatus = ScheduledMigrationStatus.Scheduled,
                    ScheduleInterval = ScheduleInterval.OneTime,
                    ScheduledDate = now.AddMinutes(-1),
                    MigrationConfig = JsonConvert.SerializeObject(config),
                    SelectedSourceItems = JsonConvert.SerializeObject(Tuple.Create(
                        new List<SCFolder> { new SCFolder { Id = folder.Id, Name = "Reports", Url = "Reports", IsFolder = true, Author = "admin" } },
                        new List<SCFile> { new SCFile { Id = file.Id, Name = "plan.txt", Url = "Reports/plan.txt", MimeType = "text/plain", FileSizeInBytes = 2, Author = "admin" } })),
                    AditionalInfo = JsonConvert.SerializeObject(new { ListId = library.Id, FolderUrl = library.Web.Url + "/Shared Documents" }),
                    CopyOptions = JsonConvert.SerializeObject(new ContentMigrationTemplateMessage
                    {
                        ContentMigrationTemplate = new ContentMigrationTemplate(),
                        ColumnMappings = new List<SKFieldMappingInfo>(),
                        FileSystemColumnMappings = new List<SKFieldMappingInfo>(),
                        SilentModeActionBehaviour = new SilentModeActionBehaviour()
                    })
                };
                await store.SaveScheduledItemAsync(job);
                var follower = new ScheduledItem { Name = "After", ParentId = job.Id, MigrationStatus = ScheduledMigrationStatus.Scheduled, MigrationModule = MigrationModule.Alfresco };
                await store.SaveScheduledItemAsync(follower);
                var runner = new ScheduledJobRunner(store, container);

                Assert.Equal(new[] { job.Id }, (await runner.GetDueJobsAsync(now)).Select(j => j.Id));
                var run = (await runner.RunDueJobsAsync(now)).Single();

                Assert.Equal(MigrationStatus.Completed, run.MigrationStatus);
                Assert.Equal("v1", Encoding.UTF8.GetString(library.GetItemByUrl("/Shared Documents/Reports/plan.txt").File.Content));
                Assert.Equal(ScheduledMigrationStatus.Completed, (await store.GetScheduledItemAsync(job.Id)).MigrationStatus);
                var history = (await store.GetScheduledHistoriesAsync(job.Id)).Single();
                Assert.Equal(ScheduledMigrationStatus.Completed, history.ScheduledMigrationStatus);
                Assert.Equal("Reports", history.Name);
                Assert.Contains(await store.GetAllTransferredItemDetailsAsync(history.ReportId, ItemMigrationStatus.Migrated), r => r.Title == "plan.txt");
                Assert.Equal(new[] { follower.Id }, (await runner.GetDueJobsAsync(now)).Select(j => j.Id));
            }
            finally
            {
                sp.Stop();
                alfresco.Stop();
            }
        }
    }
}

/*
 * Exercises governance data collection against a local SharePointServer holding /sites/ops with a
 * Tasks list, with jobs kept by a SqliteManager in a temp folder. TickAsync grants a licence made
 * of the GovernanceStateless packages, builds a GovernanceConfigPackage whose Autofac lifetime
 * scope supplies the store, data provider and updater, loads the stored jobs into
 * GovernanceScheduledHomeViewModel and fires one Scheduler_Elapsed. Because the tick starts runs
 * without awaiting them, the two tick tests poll the store up to 100 times at 100 ms, about ten
 * seconds. The last two tests check next-run calculation and schedule form serialization with no
 * server. Dispose restores the licence captured at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Governance.Scheduled;
using Newtonsoft.Json;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// A data-collection job as the job form stores it (scheduled every two hours, on this machine,
    /// its user protected), found and run by the program's scheduler (GovernanceScheduledHomeViewModel,
    /// as AppBootstrapper.Governance starts it) on a tick, with the licence that includes its package.
    /// </summary>
    public class ScheduledDataCollectionTests : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment hands each instance its own port, 17901 for the first, so servers
        /// started by successive tests do not clash on one address.
        /// </summary>
        private static int _port = 17900;
        private readonly SharePointServer _sp;
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-sched-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        /// <summary>
        /// Captured before any test runs, because TickAsync overwrites the shared
        /// MigratorClientContext.Current.LicenseInfo and Dispose puts this value back.
        /// </summary>
        private readonly LicenseModel _licence = MigratorClientContext.Current.LicenseInfo;

        public ScheduledDataCollectionTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _sp.AddWeb("/sites/ops", "Ops").AddList("Tasks", "Lists/Tasks", false);
            var builder = new ContainerBuilder();
            // Each resolve builds a new SqliteManager on the same folder the tests write to, so
            // the run sees the jobs the test saved.
            builder.Register(c => new SqliteManager(_storeFolder)).As<ISqliteManager>();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            builder.RegisterType<DataUpdater>().As<IDataUpdater>();
            _container = builder.Build();
        }

        [Fact]
        public async Task ScheduledJobIsFoundByTheSchedulerAndRunOnThisMachine()
        {
            var store = new SqliteManager(_storeFolder);
            // Hours = 2 with Interval hour means every two hours; StartsFrom a minute in the past
            // makes it due on the first tick, and MachineId matches this machine so the scheduler
            // takes it; UserName is stored encrypted.
            var job = new ScheduleJobView
            {
                Id = Guid.NewGuid(),
                SiteColUrl = _sp.BaseUrl + "/sites/ops",
                Status = ScheduledJobStatus.Scheduled,
                ScheduleInterval = GovernanceScheduleInterval.hourly_run,
                IntervalConfiguration = JsonConvert.SerializeObject(new Hourly { Hours = 2, Interval = GovernanceInterval.hour }),
                StartsFrom = DateTime.UtcNow.AddMinutes(-1),
                MachineId = DeviceHelper.GetMachineId(),
                UserName = EncryptionHelper.Encrypt("admin@contoso.com")
            };
            await store.SaveOrUpdateDataCollectionJobAsync(job.GetDataCollectionJob(), false);
            // A daily job whose time was never stored (as the connection tab saved its jobs): it
            // cannot be read, and the tick goes on with the other jobs.
            var unreadable = new ScheduleJobView { Id = Guid.NewGuid(), SiteColUrl = job.SiteColUrl, Status = ScheduledJobStatus.Scheduled, ScheduleInterval = GovernanceScheduleInterval.daily_run, MachineId = job.MachineId };
            // Saved after the readable job, so the tick meets both; the test passing shows the
            // unreadable job does not stop the due one from running.
            await store.SaveOrUpdateDataCollectionJobAsync(unreadable.GetDataCollectionJob(), false);

            await TickAsync(store);

            // GetActiveSCBySiteColIdAsync is keyed by the web's Id as a string, read from the
            // server after the tick.
            var siteId = _sp.FindWeb("/sites/ops").Id.ToString();
            // The run is not awaited by the tick: its end is when the job is stored as scheduled again with what it read.
            for (var i = 0; i < 100 && (await store.GetActiveSCBySiteColIdAsync(siteId) == null
                                        || (await store.GetDataCollectionJobsAsync()).Single(j => j.Id == job.Id).Status != ScheduledJobStatus.Scheduled); i++)
                await Task.Delay(100);
            // LastRan away from DateTime.MinValue shows the job actually ran, and decrypting
            // UserName shows the re-save kept the encrypted user intact.
            var ran = (await store.GetDataCollectionJobsAsync()).Single(j => j.Id == job.Id);
            Assert.Equal(ScheduledJobStatus.Scheduled, ran.Status);
            Assert.NotEqual(DateTime.MinValue, ran.LastRan);
            Assert.Equal("admin@contoso.com", EncryptionHelper.Decrypt(ran.UserName));
            Assert.NotNull(await store.GetActiveSCBySiteColIdAsync(siteId));
        }

        [Fact]
        public async Task DayBasedJobThatRanAMomentAgoIsNotDueAgainOnTheNextTick()
        {
            // The daily job ran 90 seconds ago, with StartsFrom three days back, so on a day-based
            // interval it is not due again for almost a day.
            var store = new SqliteManager(_storeFolder);
            // A job every day that ran a minute and a half ago, and a due job that runs on the same tick.
            var ranLast = DateTime.UtcNow.AddSeconds(-90);
            var daily = new ScheduleJobView
            {
                Id = Guid.NewGuid(),
                SiteColUrl = _sp.BaseUrl + "/sites/ops",
                Status = ScheduledJobStatus.Scheduled,
                ScheduleInterval = GovernanceScheduleInterval.hourly_run,
                IntervalConfiguration = JsonConvert.SerializeObject(new Hourly { Hours = 1, Interval = GovernanceInterval.day }),
                StartsFrom = DateTime.UtcNow.AddDays(-3),
                LastRan = ranLast,
                MachineId = DeviceHelper.GetMachineId(),
                UserName = EncryptionHelper.Encrypt("admin@contoso.com")
            };
            // The two-hourly job is due now; its run ending is the signal the loop below waits
            // for, since the daily job gives no sign of its own.
            var due = new ScheduleJobView
            {
                Id = Guid.NewGuid(), SiteColUrl = daily.SiteColUrl, Status = ScheduledJobStatus.Scheduled, ScheduleInterval = GovernanceScheduleInterval.hourly_run,
                IntervalConfiguration = JsonConvert.SerializeObject(new Hourly { Hours = 2, Interval = GovernanceInterval.hour }),
                StartsFrom = DateTime.UtcNow.AddMinutes(-1), MachineId = daily.MachineId, UserName = daily.UserName
            };
            await store.SaveOrUpdateDataCollectionJobAsync(daily.GetDataCollectionJob(), false);
            await store.SaveOrUpdateDataCollectionJobAsync(due.GetDataCollectionJob(), false);

            await TickAsync(store);

            // The tick has looked at every job once the due job's run is over.
            for (var i = 0; i < 100 && ((await store.GetDataCollectionJobsAsync()).Single(j => j.Id == due.Id).LastRan == DateTime.MinValue
                                        || (await store.GetDataCollectionJobsAsync()).Single(j => j.Id == due.Id).Status != ScheduledJobStatus.Scheduled); i++)
                await Task.Delay(100);
            var stored = (await store.GetDataCollectionJobsAsync()).Single(j => j.Id == daily.Id);
            // Compared to within a second, with both sides in UTC, rather than exactly; the
            // message prints the moved value in round-trip "o" format.
            Assert.True(Math.Abs((stored.LastRan.ToUniversalTime() - ranLast).TotalSeconds) < 1, $"LastRan moved to {stored.LastRan:o}");
        }

        [Fact]
        public void MonthlyJobOnALaterDayOfThisMonthNextRunsOnThatDay()
        {
            // Tomorrow's day of the month at midnight UTC, a time of day already past today.
            var tomorrow = DateTime.UtcNow.Date.AddDays(1);
            // The schedule day is the day after today at 00:00 UTC, and StartsFrom two months back
            // keeps the start date from deciding the next run, so the expected next run is that
            // same day this cycle, not a month later.
            var job = new ScheduleJobView
            {
                Status = ScheduledJobStatus.Scheduled,
                ScheduleInterval = GovernanceScheduleInterval.monthly_run,
                IntervalConfiguration = JsonConvert.SerializeObject(new Monthly { SchduleDate = DateTime.SpecifyKind(tomorrow, DateTimeKind.Utc) }),
                StartsFrom = DateTime.UtcNow.AddMonths(-2)
            };

            // DateTime equality compares ticks and ignores Kind, so NextRunTime is turned to UTC
            // before being compared with the UTC midnight value.
            Assert.Equal(tomorrow, new GovernanceJobView(job).NextRunTime.ToUniversalTime());
        }

        [Fact]
        public void SavedScheduleIsRestoredIntoANewForm()
        {
            // Sunday at 07:30 are the values checked after the round trip;
            // GetIntervalConfiguration(0) is called before the whole object is serialized to JSON.
            var saved = new ScheduleConfiguration { SelectedInterval = GovernanceScheduleInterval.weekly_run };
            saved.Weekly.Day = DayOfWeek.Sunday;
            saved.Weekly.Time = new TimeSpan(7, 30, 0);
            saved.GetIntervalConfiguration(0);

            var restored = new ScheduleConfiguration();
            // A fresh form is filled through DeserializeObject from that JSON, as a saved job
            // reopened in the form would be.
            restored.DeserializeObject(JsonConvert.SerializeObject(saved));

            Assert.Equal(DayOfWeek.Sunday, restored.Weekly.Day);
            Assert.Equal(new TimeSpan(7, 30, 0), restored.Weekly.Time);
        }

        /// <summary>One tick of the scheduler over the stored jobs; the licence the test grants opens its gate.</summary>
        private async Task TickAsync(SqliteManager store)
        {
            // Replaces the shared licence with exactly the package ids whose Module is
            // GovernanceStateless; Dispose restores the original.
            MigratorClientContext.Current.LicenseInfo = new LicenseModel { Packages = SKConstant.Packages.Where(p => p.Module == MigrationModule.GovernanceStateless).Select(p => p.Id).ToList() };
            var config = new GovernanceConfigPackage { Id = Guid.NewGuid(), Logger = new SKLogger(Guid.NewGuid()) };
            // The scope also registers the config itself, so services resolved from it can take
            // the package.
            config.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(config));
            var scheduler = new GovernanceScheduledHomeViewModel(new EventAggregator(), null, store) { GovernanceConfig = config };
            // Loads the stored jobs first; Scheduler_Elapsed is then called directly, standing for
            // one timer tick.
            await scheduler.GetScheduledJobsAsync(true);
            scheduler.Scheduler_Elapsed();
        }

        /// <summary>
        /// The licence is restored before anything else, then the container, server and store
        /// folder are released.
        /// </summary>
        public void Dispose()
        {
            MigratorClientContext.Current.LicenseInfo = _licence;
            _container.Dispose();
            _sp.Stop();
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }
    }
}

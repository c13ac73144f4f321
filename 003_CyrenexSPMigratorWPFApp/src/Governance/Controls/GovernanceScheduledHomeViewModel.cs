/*
 * Keeps an in-memory list of governance jobs that SQLite reports as Scheduled. On each call to
 * Scheduler_Elapsed it picks the jobs that are due by their interval settings, belong to this
 * machine and, for autonomous jobs, still have a valid connection. It marks those jobs in
 * progress, saves them, and hands them to a data updater built in a fresh Autofac child scope. The
 * list is reloaded by GetScheduledJobsAsync when an UpdateGovernanceScheduledJobsMessage arrives
 * and after NotifyJobCompledted. GovernanceBaseFactory and GovernanceConfig are set through
 * properties and must be set before a tick starts a job or sends a notification.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.TableStorage;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Notification;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Governance.Scheduled;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// The view model passes itself as Notifier to the data updater, so the updater can call
    /// NotifyNotification and NotifyJobCompledted on it.
    /// </summary>
    public class GovernanceScheduledHomeViewModel : Screen, INotificationNotifier, IHandle<UpdateGovernanceScheduledJobsMessage>
    {
        /// <summary>
        /// Jobs started by any tick are appended here and never removed, so the hand-off to the
        /// updater filters this list by the ids started in the current tick.
        /// </summary>
        private List<ScheduleJobView> _startJobs = new List<ScheduleJobView>();

        IEventAggregator _eventAggregator;
        IMetroDialogManager _dialogManager;
        ISqliteManager _sqliteManager;
        private IDataUpdater _dataUpdater;

        /// <summary>
        /// Starts empty, so a tick before the first load does nothing. GetScheduledJobsAsync
        /// replaces the whole list instead of merging into it.
        /// </summary>
        private List<ScheduleJobView> _scheduledJobs;
        public IGovernanceBaseFactory GovernanceBaseFactory { get; set; }
        public GovernanceConfigPackage GovernanceConfig { get; set; }
        #region Life cycle Events
        public GovernanceScheduledHomeViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager, ISqliteManager sqliteManager)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _eventAggregator.Subscribe(this);
            _sqliteManager = sqliteManager;
            _scheduledJobs = new List<ScheduleJobView>();
            // The SQLite manager is given the client's base config before any query runs through
            // it.
            _sqliteManager.CyrenexBaseConfig = MigratorClientContext.Current.CyrenexBaseConfig;
            // Not awaited, so the constructor returns before the reset finishes. Failures are
            // logged inside the called method rather than thrown here.
            MoveInprogressSchedulesToCompleteAsync();
        }



        /// <summary>
        /// This is async void, so callers cannot await it or see its errors, and every exception is
        /// caught and logged inside.
        /// </summary>
        public async void Scheduler_Elapsed()
        {

            // Jobs run only when the license lists the Id of a package whose module is
            // GovernanceStateless. A null LicenseInfo means nothing runs.
            if (SKConstant.Packages.Any(s => s.Module == MigrationModule.GovernanceStateless && MigratorClientContext.Current.LicenseInfo != null && MigratorClientContext.Current.LicenseInfo.Packages.Contains(s.Id)))
            {
                try
                {
                    // Ids of the jobs started in this tick only, unlike _startJobs.
                    List<Guid> startedJobs = new List<Guid>();
                    // Status is changed to Inprogress on these same objects, so a job started by
                    // an earlier tick is skipped until the list is reloaded from SQLite.
                    foreach (var sitem in _scheduledJobs.Where(s => s.Status == ScheduledJobStatus.Scheduled))
                    {
                        // A job whose settings cannot be read (e.g. no interval configuration) is logged and
                        // skipped; the tick goes on with the other jobs.
                        try
                        {
                            bool canStart = false;

                            // Stored times are UTC and are compared in local time. An EndsOn of
                            // DateTime.MinValue means the job has no end date.
                            if (DateTime.Now < sitem.StartsFrom.ToLocalTime() || (sitem.EndsOn != DateTime.MinValue && DateTime.Now > sitem.EndsOn.ToLocalTime()))
                            {
                                continue;
                            }
                            switch (sitem.ScheduleInterval)
                            {
                                case GovernanceScheduleInterval.Hourly:
                                    var hourlyConfig = JsonConvert.DeserializeObject<Hourly>(sitem.IntervalConfiguration);

                                    // Zero or negative once the start time has passed.
                                    TimeSpan hourDiff = sitem.StartsFrom.ToLocalTime() - DateTime.Now;

                                    if (hourlyConfig.Interval == GovernanceInterval.Hour)
                                    {
                                        if (hourDiff.TotalMinutes <= 0)
                                        {
                                            // A LastRan that still equals MinValue after
                                            // conversion is treated as never run, so the job
                                            // starts at once.
                                            if (sitem.LastRan.ToLocalTime() == DateTime.MinValue)
                                            {
                                                canStart = true;
                                                sitem.Status = ScheduledJobStatus.Inprogress;

                                            }
                                            else
                                            {
                                                // For example, a last run at 09:00 with Hours 3
                                                // gives a next run at 12:00. Convert.ToInt32 rounds
                                                // the minutes (0.5 rounds to 0), so the job is due
                                                // from 11:59:30.
                                                var nextHour = sitem.LastRan.ToLocalTime().AddHours(hourlyConfig.Hours);
                                                var hourdiff = nextHour - DateTime.Now;

                                                // The second condition also starts the job when
                                                // StartsFrom lies after the last run but before the
                                                // next computed run. A start date moved forward
                                                // therefore triggers a run as soon as the window
                                                // opens.
                                                if (Convert.ToInt32(hourdiff.TotalMinutes) <= 0
                                                    || (sitem.LastRan.ToLocalTime() <= sitem.StartsFrom.ToLocalTime() && sitem.StartsFrom.ToLocalTime() < nextHour))
                                                {
                                                    canStart = true;
                                                    sitem.Status = ScheduledJobStatus.Inprogress;

                                                }

                                            }
                                        }
                                    }
                                    else
                                    {

                                        // Outside Hour mode only the window check above gates the
                                        // first run.
                                        if (sitem.LastRan.ToLocalTime() == DateTime.MinValue)
                                        {

                                            canStart = true;
                                            sitem.Status = ScheduledJobStatus.Inprogress;

                                        }
                                        else
                                        {


                                            // Outside Hour mode the Hours value is added as days, and
                                            // that next run is compared with now. For example, a last
                                            // run on 10 June at 09:00 with Hours 2 makes the job due
                                            // from about 08:59:30 on 12 June.
                                            var nextDay = sitem.LastRan.ToLocalTime().AddDays(hourlyConfig.Hours);

                                            var timediff = nextDay - DateTime.Now;

                                            if (Convert.ToInt32(timediff.TotalMinutes) <= 0
                                                || (sitem.LastRan.ToLocalTime() <= sitem.StartsFrom.ToLocalTime() && sitem.StartsFrom.ToLocalTime() < nextDay))
                                            {
                                                canStart = true;
                                                sitem.Status = ScheduledJobStatus.Inprogress;

                                            }
                                        }
                                    }
                                    break;
                                case GovernanceScheduleInterval.Daily:
                                    // Time is stored in UTC and is converted to the local time of
                                    // day before it is compared.
                                    var dailyConfig = JsonConvert.DeserializeObject<Daily>(sitem.IntervalConfiguration);
                                    dailyConfig.Time = DateTimeHelper.ConvertUTCTimeToLocal(dailyConfig.Time);

                                    if (dailyConfig != null)
                                    {
                                        // Due when the difference rounds to 0 minutes, roughly 30
                                        // seconds either side. For example, with Time 14:00, a
                                        // tick at 13:59:40 gives 0.33, which rounds to 0, and the
                                        // job starts. A tick at 14:00:31 gives -0.52, which rounds
                                        // to -1. If no tick falls inside that window, the day's
                                        // run is not started.
                                        var timediff = dailyConfig.Time - DateTime.Now.TimeOfDay;
                                        if (Convert.ToInt32(timediff.TotalMinutes) == 0)
                                        {

                                            canStart = true;
                                            sitem.Status = ScheduledJobStatus.Inprogress;

                                        }
                                    }
                                    break;
                                case GovernanceScheduleInterval.Weekly:
                                    var weekConfig = JsonConvert.DeserializeObject<Weekly>(sitem.IntervalConfiguration);
                                    weekConfig.Time = DateTimeHelper.ConvertUTCTimeToLocal(weekConfig.Time);

                                    // Uses the same rounding window as Daily, with the subtraction
                                    // reversed. The local day of the week must also match Day.
                                    var weekdiff = DateTime.Now.TimeOfDay - weekConfig.Time;

                                    if (weekConfig != null && weekConfig.Day == DateTime.Now.DayOfWeek && Convert.ToInt32(weekdiff.TotalMinutes) == 0)
                                    {
                                        canStart = true;
                                        sitem.Status = ScheduledJobStatus.Inprogress;

                                    }
                                    break;

                                case GovernanceScheduleInterval.Monthly:
                                    var monthConfig = JsonConvert.DeserializeObject<Monthly>(sitem.IntervalConfiguration);
                                    monthConfig.Time = DateTimeHelper.ConvertUTCTimeToLocal(monthConfig.Time);
                                    // The comparison below uses the day of the month and the time
                                    // of day of SchduleDate after conversion to local time.
                                    monthConfig.SchduleDate = monthConfig.SchduleDate.ToLocalTime();

                                    if (monthConfig != null && monthConfig.SchduleDate.Day == DateTime.Now.Day)
                                    {
                                        var monthdiff = monthConfig.SchduleDate.TimeOfDay - DateTime.Now.TimeOfDay;
                                        // The window runs from the scheduled time to one minute
                                        // after it. For example, with SchduleDate on the 15th at
                                        // 08:00, a tick at 08:00:45 gives -0.75 and the job
                                        // starts. A tick at 07:59:50 gives +0.17 and it does not.
                                        // A month without that day number never matches.
                                        if ((monthdiff.TotalMinutes >= -1) && (monthdiff.TotalMinutes <= 0))
                                        {
                                            canStart = true;
                                            sitem.Status = ScheduledJobStatus.Inprogress;


                                        }
                                    }
                                    break;
                                default:
                                    break;

                            }

                            if (canStart)
                            {

                                // The machine id is loaded lazily. A due job starts only on the
                                // machine whose id is stored on it.
                                if (string.IsNullOrEmpty(DeviceHelper.MachineId))
                                {
                                    DeviceHelper.GetMachineId();
                                }
                                if (DeviceHelper.MachineId == sitem.MachineId)
                                {
                                    bool isExpired = false;
                                    // Only Autonomous jobs have their connection checked. For
                                    // Microsoft connections the first MicrosoftConnections entry
                                    // is tested. Any exception during the check counts as expired.
                                    if (sitem.AuthenticationType == AuthenticationType.Autonomous)
                                    {
                                        ConnectionHelper connectionHelper = new ConnectionHelper();
                                        try
                                        {
                                            if (sitem.ConenctionType == ConnectionType.Microsoft)
                                            {
                                                isExpired = await connectionHelper.IsExpired(sitem.CreateAndGetConnection(sitem.SiteColUrl).MicrosoftConnections[0], GovernanceConfig);
                                            }
                                            else
                                            {
                                                isExpired = await connectionHelper.IsExpired(sitem.CreateAndGetConnection(sitem.SiteColUrl), GovernanceConfig);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            isExpired = true;
                                        }

                                        // The notification goes to the job's user (RecordId is
                                        // UserId). The job is saved with Error status, so it is
                                        // not loaded again with the Scheduled jobs.
                                        if (isExpired == true)
                                        {
                                            // notify the user

                                            Notification notification = new Notification()
                                            {
                                                RecordId = sitem.UserId,
                                                NotificationType = NotificationType.Information,
                                                ModuleType = NotificationModuleType.SharePointGovernance,
                                                Time = DateTime.Now,
                                                Title = sitem.SiteColUrl,
                                                Message = "This job requires re-authentication ",
                                                IsMicrosoftConnection = (sitem.ConenctionType == ConnectionType.Microsoft) ? true : false
                                            };
                                            NotifyNotification(notification);
                                            isExpired = true;
                                            sitem.Status = ScheduledJobStatus.Error;
                                            await _sqliteManager.SaveOrUpdateDataCollectionJobAsync(sitem.GetDataCollectionJob(), true);
                                        }
                                    }

                                    // Jobs that were already due are set to Inprogress above. This
                                    // block also stamps LastRan in UTC, which matches the
                                    // ToLocalTime reads in the interval checks.
                                    if (!isExpired)
                                    {
                                        sitem.Status = ScheduledJobStatus.Inprogress;
                                        sitem.LastRan = DateTime.UtcNow;
                                        // With log analytics enabled, the job is saved to table
                                        // storage; otherwise it is saved to SQLite. The same flag
                                        // picks the audit manager below.
                                        if (SKConstant.IsLogAnalytics)
                                        {
                                            using (var cloudStorage = GovernanceBaseFactory.GetInstance<ITableStorageContract>())
                                            {
                                                cloudStorage.CyrenexBaseConfig = GovernanceConfig;
                                                await cloudStorage.SaveDataCollection(ModelViewHelper.GetDataCollectionFromScheduleJobView(sitem));
                                            }
                                        }
                                        else
                                        {
                                            await _sqliteManager.SaveOrUpdateDataCollectionJobAsync(sitem.GetDataCollectionJob(), true);
                                        }
                                        // A failure in one of the saves above throws before these
                                        // lines run, so that job is logged by the per-job catch
                                        // and not handed to the updater.
                                        _startJobs.Add(sitem);
                                        startedJobs.Add(sitem.Id);
                                    }


                                }
                                else
                                {
                                    // This job should run in another machine
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex, $"[Scheduler_Elapsed] Job {sitem.Id} ({sitem.SiteColUrl})");
                        }
                    }
                    // Nothing below runs unless at least one job started. The disk check runs on
                    // the thread pool and is not awaited.
                    if (startedJobs.Count > 0)
                    {
                        Task.Run(() => CheckAndSendLowDiskSpaceWarningNotification());
                        // Each batch gets its own config package with a new Id, a logger tied to
                        // that Id and an empty form-digest bag.
                        var newGovernanceConfigPackage = new GovernanceConfigPackage()
                        {
                            Id = Guid.NewGuid(),
                            FormDigestInfo = new ConcurrentBag<CyrenexFormDigestInfo>()
                        };
                        newGovernanceConfigPackage.Logger = new SKLogger(newGovernanceConfigPackage.Id);
                        // The child scope comes from GovernanceConfig.Scope, so GovernanceConfig
                        // must be set before a tick can start jobs.
                        newGovernanceConfigPackage.Scope = GovernanceConfig.Scope.BeginLifetimeScope(builder =>
                        {
                            builder.RegisterInstance(newGovernanceConfigPackage);
                            // The package is registered both as itself and as CyrenexBaseConfig,
                            // so services asking for either type get this package.
                            builder.RegisterInstance(newGovernanceConfigPackage).As<CyrenexBaseConfig>();
                            if (SKConstant.IsLogAnalytics)
                            {
                                // ExternallyOwned tells Autofac not to dispose the audit manager
                                // instance when the scope ends.
                                builder.RegisterType<Cyrenex.SKGovernance.Services.AuditManager.LogAnalyticsWorkspace>().As<Cyrenex.SKGovernance.Services.AuditManager.IAuditManager>().ExternallyOwned();
                            }
                            else
                            {
                                builder.RegisterType<Cyrenex.SKGovernance.Services.AuditManager.SqliteActivityManager>().As<Cyrenex.SKGovernance.Services.AuditManager.IAuditManager>().ExternallyOwned();
                            }
                        });
                        // A new updater is resolved for every batch, and the field points to the
                        // latest one.
                        _dataUpdater = newGovernanceConfigPackage.GetInstance<IDataUpdater>();
                        _dataUpdater.Notifier = this;

                        // Passes only this tick's jobs that are still Inprogress, although
                        // _startJobs also holds jobs from earlier ticks.
                        _dataUpdater.RunScheduledJobs(_startJobs.Where(s => s.Status == ScheduledJobStatus.Inprogress && startedJobs.Contains(s.Id)).ToList());

                        // Published after the batch is handed off, so the jobs screen shows the
                        // new statuses.
                        _eventAggregator.PublishOnUIThread(new RefreshGovernanceJobsScreenMessage());
                    }
                }

                catch (Exception ex)
                {

                    // Catches failures outside the per-job block, such as scope creation or
                    // updater resolution. Jobs already saved as Inprogress stay that way.
                    MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Checks drive "C" and shows a toast when DriveManager reports too little free space.
        /// Exceptions are logged, since this runs unobserved on the thread pool.
        /// </summary>
        public void CheckAndSendLowDiskSpaceWarningNotification()
        {
            try
            {
                using (var driveManager = new DriveManager())
                {
                    var hasCDriveHasLessSpace = driveManager.HasCDriveHasLessSpace("C");

                    if (hasCDriveHasLessSpace)
                    {
                        SendNotification(new Notification
                        {
                            NotificationType = NotificationType.Information,
                            ModuleType = NotificationModuleType.Migration,
                            Time = DateTime.Now,
                            Title = "Low Disk Space",
                            Message = "You are running out of disk on Local Disk (C:).\nMinimum 5 GB of free space is required to perform the migrations.\n\nWe recommend minimum 50 GB of free space in C: drive to avoid memory issues during migrations.",
                            OpenSMReportsMessage = null
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Resolves the notification manager through Caliburn's IoC, whereas NotifyNotification
        /// uses GovernanceBaseFactory.
        /// </summary>
        private void SendNotification(Notification notification)
        {
            INotificationManager notificationManager = IoC.Get<INotificationManager>();
            notificationManager.NotifyScheduledItemToast(notification);
        }

        /// <summary>
        /// Exceptions are logged and swallowed, because the constructor starts this method without
        /// awaiting it.
        /// </summary>
        private async Task MoveInprogressSchedulesToCompleteAsync()
        {
            try
            {
                await _sqliteManager.MoveInprogressSchedulesToCompleteAsync();
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Loads only jobs in Scheduled status. If the query throws, the previous list is kept and
        /// the error is logged.
        /// </summary>
        public async Task GetScheduledJobsAsync(bool isInit = false)
        {
            try
            {
                _scheduledJobs = await _sqliteManager.GetScheduleJobsAsync(ScheduledJobStatus.Scheduled);
            }
        
            catch (Exception ex)
            {

                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }


        /// <summary>
        /// This async void handler runs on every UpdateGovernanceScheduledJobsMessage and replaces
        /// the job list.
        /// </summary>
        public async void Handle(UpdateGovernanceScheduledJobsMessage message)
        {
            await GetScheduledJobsAsync();
        }

        /// <summary>
        /// Called by the tick for expired connections and available to the updater through
        /// INotificationNotifier. Failures are logged with GovernanceConfig's logger.
        /// </summary>
        public void NotifyNotification(Notification notification)
        {
            try
            {
                INotificationManager notificationManager = GovernanceBaseFactory.GetInstance<INotificationManager>();

                notificationManager.NotifyScheduledItemToast(notification);
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The list is reloaded before the refresh message is published, so the screen refresh
        /// follows the new list.
        /// </summary>
        public async void NotifyJobCompledted()
        {
            await GetScheduledJobsAsync();
            _eventAggregator.PublishOnUIThread(new RefreshGovernanceJobsScreenMessage());
        }
        #endregion
    }
}

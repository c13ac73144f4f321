/*
 * Loads scheduled, running, completed and expired migration jobs from the history manager into
 * bindable lists for a home screen. Each call to Scheduler_Elapsed decides which scheduled jobs
 * are due and marks them running. _scheduledMigrations holds the full scheduled list that the
 * scheduler walks, while the displayed lists show only non-Teams jobs, most capped at ten.
 * InProgress doubles as the guard against starting a recurring job twice. Teams jobs first pass a
 * connection-expiry check that can raise toast notifications. Editing works on a copy shown in an
 * overlay chosen by SelectedTabIndex, and aggregator messages trigger reloads or navigation to the
 * master-jobs tab.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// The constructor subscribes the instance to the event aggregator, which is how the three
    /// Handle methods receive reload and navigation messages.
    /// </summary>
    public class ScheduledHomeViewModel : Screen, IHandle<UpdateScheduledMigrationsMessage>, IHandle<UpdateTeamsJobsMessage>,
       IHandle<NavigateToTeamsScheduleView>
    {
        #region properties

        private BindableCollection<ScheduledItem> scheduled;

        /// <summary>
        /// Shows the ten non-Teams scheduled jobs with the highest Id. Reloads replace the whole
        /// collection, so the setter raises the change notification.
        /// </summary>
        public BindableCollection<ScheduledItem> Scheduled
        {
            get { return scheduled; }
            set
            {
                scheduled = value;
                NotifyOfPropertyChange(() => Scheduled);
            }
        }

        private BindableCollection<ScheduledItem> expired;

        /// <summary>
        /// Filled from schedule items whose status is Completed rather than from history, taking
        /// the ten with the latest CompletedOn among non-Teams jobs.
        /// </summary>
        public BindableCollection<ScheduledItem> Expired
        {
            get { return expired; }
            set
            {
                expired = value;
                NotifyOfPropertyChange(() => Expired);
            }
        }

        private BindableCollection<ScheduledHistoryView> completed;

        /// <summary>
        /// Holds history entries with Completed status, limited to the ten non-Teams entries with
        /// the latest CompletedOn.
        /// </summary>
        public BindableCollection<ScheduledHistoryView> Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                NotifyOfPropertyChange(() => Completed);
            }
        }

        private BindableCollection<ScheduledHistoryView> inProgress;

        /// <summary>
        /// Holds Running history entries, oldest StartedOn first, with no cap. Scheduler_Elapsed
        /// appends to it, and the scheduler, edit and delete paths look up ScheduledItemId here to
        /// detect a job that is already running.
        /// </summary>
        public BindableCollection<ScheduledHistoryView> InProgress
        {
            get { return inProgress; }
            set
            {
                inProgress = value;
                NotifyOfPropertyChange(() => InProgress);
            }
        }

        /// <summary>
        /// Constant true, exposed for binding.
        /// </summary>
        public bool IsHomeView
        {
            get { return true; }
        }

        private bool hasScheduled;

        /// <summary>
        /// Like the other Has flags, this is only recomputed by RefreshFlags, not when the
        /// collection changes by itself.
        /// </summary>
        public bool HasSheduled
        {
            get { return hasScheduled; }
            set
            {
                hasScheduled = value;
                NotifyOfPropertyChange(() => HasSheduled);
            }
        }

        private bool hasRunning;

        public bool HasRunning
        {
            get { return hasRunning; }
            set
            {
                hasRunning = value;
                NotifyOfPropertyChange(() => HasRunning);
            }
        }

        private bool hasCompleted;

        public bool HasCompleted
        {
            get { return hasCompleted; }
            set
            {
                hasCompleted = value;
                NotifyOfPropertyChange(() => HasCompleted);
            }
        }

        private bool hasExpired;

        public bool HasExpired
        {
            get { return hasExpired; }
            set
            {
                hasExpired = value;
                NotifyOfPropertyChange(() => HasExpired);
            }
        }

        private IEventAggregator _eventAggregator { get; set; }

        private IMigrationHistoryManager _migrationHistoryManager { get; set; }

        private IMetroDialogManager _dialogManager { get; set; }

        /// <summary>
        /// Overlay for editing on tab 0. It is set through SetOverlayVisibility rather than
        /// directly.
        /// </summary>
        private Visibility overlayVisibility;

        public Visibility OverlayVisibility
        {
            get { return overlayVisibility; }
            set
            {
                overlayVisibility = value;
                NotifyOfPropertyChange(() => OverlayVisibility);
            }
        }

        /// <summary>
        /// Full list of individual scheduled items, Teams jobs included and not capped. The
        /// scheduler iterates it, GetItems filters it by tab, and RefreshFlags counts it.
        /// </summary>
        List<ScheduledItem> _scheduledMigrations;

        private ScheduledItem selectedScheduledItem;

        /// <summary>
        /// Holds a field-by-field copy made in EditScheduledItem, so the list row stays unchanged
        /// until UpdateScheduledItem saves and reloads.
        /// </summary>
        public ScheduledItem SelectedScheduledItem
        {
            get { return selectedScheduledItem; }
            set
            {
                selectedScheduledItem = value;
                NotifyOfPropertyChange(() => SelectedScheduledItem);
            }
        }

        private ScheduleConfigurationViewModel scheduleJobConfiguration;

        /// <summary>
        /// Editor for tab 0. EditScheduledItem creates a new one for each edit.
        /// </summary>
        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get { return scheduleJobConfiguration; }
            set
            {
                scheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => ScheduleJobConfiguration);
            }
        }
        private ScheduleConfigurationViewModel teamsScheduleJobConfiguration;

        /// <summary>
        /// Editor read by UpdateScheduledItem whenever SelectedTabIndex is not 0.
        /// </summary>
        public ScheduleConfigurationViewModel TeamsScheduleJobConfiguration
        {
            get { return teamsScheduleJobConfiguration; }
            set
            {
                teamsScheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => TeamsScheduleJobConfiguration);
            }
        }


        private bool showMoreScheduled;

        /// <summary>
        /// True when _scheduledMigrations holds more than ten items. That count includes Teams
        /// jobs, so it can differ from what Scheduled shows.
        /// </summary>
        public bool ShowMoreScheduled
        {
            get { return showMoreScheduled; }
            set
            {
                showMoreScheduled = value;
                NotifyOfPropertyChange(() => ShowMoreScheduled);
            }
        }


        private int selectedTabIndex = 0;
        /// <summary>
        /// Index 0 is the non-Teams view, and any other value routes overlays, editors and GetItems
        /// to the Teams side. The setter starts OpenScheduledMasterJob before notifying, and that
        /// async void call is not awaited.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                OpenScheduledMasterJob();
                NotifyOfPropertyChange(() => SelectedTabIndex);

            }
        }

        /// <summary>
        /// Does work only after Handle(NavigateToTeamsScheduleView) has set OpenScheduledJob and
        /// ScheduleMasterItem. It reloads master jobs off the UI thread, expands the matching row,
        /// activates the child view model and opens that job's info.
        /// </summary>
        private async void OpenScheduledMasterJob()
        {
            if (OpenScheduledJob && ScheduleMasterItem != null)
            {
                await Task.Run(() => ScheduleMasterJobsViewModel.GetAllMasterJobs());
                var job = ScheduleMasterJobsViewModel.MasterJobItems.FirstOrDefault(s => s.ScheduleMasterItem.Id == ScheduleMasterItem.Id);
                // The row is expanded only when a master job with the same Id is found. The info
                // panel opens either way.
                if (job != null && job.ScheduleMasterItem.Id == ScheduleMasterItem.Id)
                    await Task.Run(() => ScheduleMasterJobsViewModel.ExpandRow(job));
                this.ScheduleMasterJobsViewModel.ActivateWith(this);
                ScheduleMasterJobsViewModel.OpenMasterJobinfo(ScheduleMasterItem);
                // Clearing the flag makes this one-shot, so later tab switches do not reopen the
                // job.
                OpenScheduledJob = false;
            }
        }

        public bool OpenScheduledJob { get; set; }
        public ScheduleMasterItem ScheduleMasterItem { get; set; }

        private int selectedSubTabIndex = 0;
        public int SelectedSubTabIndex
        {
            get { return selectedSubTabIndex; }
            set
            {
                selectedSubTabIndex = value;
                NotifyOfPropertyChange(() => SelectedSubTabIndex);
            }
        }

        /// <summary>
        /// Starts collapsed. It is used instead of OverlayVisibility whenever SelectedTabIndex is
        /// not 0.
        /// </summary>
        private Visibility overlayTeamsVisibility = Visibility.Collapsed;
        public Visibility OverlayTeamsVisibility
        {
            get { return overlayTeamsVisibility; }
            set
            {
                overlayTeamsVisibility = value;
                NotifyOfPropertyChange(() => OverlayTeamsVisibility);
            }
        }


        private ScheduleMasterJobsViewModel scheduleMasterJobsViewModel;

        /// <summary>
        /// Created and given its first load in the constructor, sharing the same aggregator,
        /// history manager and dialog manager.
        /// </summary>
        public ScheduleMasterJobsViewModel ScheduleMasterJobsViewModel
        {
            get { return scheduleMasterJobsViewModel; }
            set
            {
                scheduleMasterJobsViewModel = value;
                NotifyOfPropertyChange(() => ScheduleMasterJobsViewModel);
            }
        }

        #endregion




        /// <summary>
        /// Resolved from IoC rather than injected. Only SendNotification uses it.
        /// </summary>
        protected readonly INotificationManager notificationManager;

        #region MyRegion
        /// <summary>
        /// The initial load runs on the thread pool without being awaited, so the bound collections
        /// stay null until it finishes. RefreshFlags copes with that through null-conditional
        /// access.
        /// </summary>
        public ScheduledHomeViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager historyManager,
            IMetroDialogManager dialogManager
            )
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            // Starting with an empty list lets RefreshFlags and the scheduler run before the
            // background load replaces it.
            _scheduledMigrations = new List<ScheduledItem>();

            _migrationHistoryManager = historyManager;

            notificationManager = IoC.Get<INotificationManager>();
            // Passing true makes the load first move leftover in-progress schedules to complete.
            Task.Run(() => GetScheduledItemsAsync(true));
            OverlayVisibility = Visibility.Collapsed;
            _eventAggregator.Subscribe(this);

            ScheduleMasterJobsViewModel = new ScheduleMasterJobsViewModel(eventAggregator,historyManager,dialogManager);
            // Passes true to the master-jobs load; its meaning lies in
            // ScheduleMasterJobsViewModel.
            ScheduleMasterJobsViewModel.GetAllMasterJobs(true);
        }
        #endregion

        /// <summary>
        /// Scheduler_s the elapsed.
        /// </summary>
        public async void Scheduler_Elapsed()

        {
            // An exception anywhere ends the pass after logging. Jobs already started in that pass
            // stay Running, but the removal of Date jobs and RefreshFlags are then skipped.
            try
            {
                // While the license is expired the whole pass does nothing, not even a flag
                // refresh.
                if (!MigratorClientContext.Current.IsLicenseExpired)
                {

                    // Collects one-shot Date jobs that were started. They are removed after the
                    // loop because removing from _scheduledMigrations while the foreach enumerates
                    // it would throw InvalidOperationException.
                    List<int> startedMigrations = new List<int>();
                    foreach (ScheduledItem sitem in _scheduledMigrations.Where(s => s.MigrationStatus == ScheduledMigrationStatus.Scheduled))
                    {
                        // A job is considered only if some package in SKConstant.Packages matches
                        // its module and the license lists that package Id. With no LicenseInfo,
                        // nothing starts.
                        if (SKConstant.Packages.Any(s => s.Module == sitem.MigrationModule && MigratorClientContext.Current.LicenseInfo != null && MigratorClientContext.Current.LicenseInfo.Packages.Contains(s.Id)))
                        {

                            bool canStart = false;
                            // Root jobs (ParentId 0 or pointing at themselves) follow their own
                            // timing. Child jobs instead wait on their parent below.
                            if (sitem.ParentId == 0 || sitem.Id == sitem.ParentId)
                            {
                                switch (sitem.ScheduleInterval)
                                {
                                    case ScheduleInterval.Date:
                                        var diff = sitem.ScheduledDate - DateTime.Now;
                                        // Convert.ToInt32 rounds to the nearest minute, so this
                                        // fires when ScheduledDate is within about half a minute
                                        // of now. For example, 0.4 min rounds to 0 and starts,
                                        // while 0.6 min rounds to 1 and does not.
                                        if (Convert.ToInt32(diff.TotalMinutes) == 0)
                                            canStart = true;

                                        break;
                                    case ScheduleInterval.Hourly:
                                        // Here `continue` skips to the next job in the foreach,
                                        // not just out of the switch, so a job outside its
                                        // StartsFrom..EndsOn window is not evaluated at all.
                                        if (DateTime.Now < sitem.StartsFrom || DateTime.Now > sitem.EndsOn)
                                        {
                                            continue;
                                        }
                                        var timeDiff = sitem.StartsFrom - DateTime.Now;
                                        if (timeDiff.TotalMinutes <= 0)
                                        {
                                            // A job that has never run (LastRan is MinValue)
                                            // starts as soon as StartsFrom is reached, without
                                            // consulting InProgress.
                                            if (sitem.LastRan == DateTime.MinValue)
                                            {
                                                canStart = true;
                                            }
                                            else
                                            {
                                                var nextHour = sitem.LastRan.AddHours(1);
                                                var timediff = nextHour - DateTime.Now;
                                                // Starts when LastRan plus one hour rounds to now or
                                                // earlier. For example, LastRan 10:00 and now
                                                // 10:59:40 gives 0.33 min, which rounds to 0 and
                                                // starts. It also starts when the last run was at or
                                                // before StartsFrom and StartsFrom falls within the
                                                // following hour. For example, LastRan 9:30 and
                                                // StartsFrom 10:00 gives nextHour 10:30, so it
                                                // starts once now passes 10:00.
                                                if (Convert.ToInt32(timediff.TotalMinutes) <= 0 || (sitem.LastRan <= sitem.StartsFrom && sitem.StartsFrom < nextHour))
                                                {
                                                    var isAlreadyRunning = InProgress.FirstOrDefault(s => s.ScheduledItemId == sitem.Id);

                                                    if (isAlreadyRunning == null)
                                                        canStart = true;
                                                }
                                            }
                                        }


                                        break;
                                    case ScheduleInterval.Daily:
                                        if (DateTime.Now < sitem.StartsFrom || DateTime.Now > sitem.EndsOn)
                                        {
                                            continue;
                                        }
                                        // The Daily config carries a time of day, and the job
                                        // fires when the rounded minute difference to now is 0.
                                        // This case has no InProgress lookup.
                                        var dailyConfig = JsonConvert.DeserializeObject<Daily>(sitem.ScheduleConfig);
                                        if (dailyConfig != null)
                                        {
                                            var timediff = dailyConfig.Time - DateTime.Now.TimeOfDay;
                                            if (Convert.ToInt32(timediff.TotalMinutes) == 0)
                                                canStart = true;
                                        }

                                        break;
                                    case ScheduleInterval.Weekly:

                                        if (DateTime.Now < sitem.StartsFrom || DateTime.Now > sitem.EndsOn)
                                        {
                                            continue;
                                        }

                                        var weekConfig = JsonConvert.DeserializeObject<Weekly>(sitem.ScheduleConfig);
                                        // The subtraction order is the reverse of the daily case,
                                        // but only a rounded value of 0 matters, so the sign has
                                        // no effect.
                                        var weekdiff = weekConfig == null ? TimeSpan.Zero : DateTime.Now.TimeOfDay - weekConfig.Time;

                                        if (weekConfig != null && weekConfig.Day == DateTime.Now.DayOfWeek && Convert.ToInt32(weekdiff.TotalMinutes) == 0)
                                        {
                                            var isAlreadyRunning = InProgress.FirstOrDefault(s => s.ScheduledItemId == sitem.Id);

                                            if (isAlreadyRunning == null)
                                                canStart = true;
                                        }

                                        break;
                                    case ScheduleInterval.Monthly:

                                        if (DateTime.Now < sitem.StartsFrom || DateTime.Now > sitem.EndsOn)
                                        {
                                            continue;
                                        }

                                        var monthConfig = JsonConvert.DeserializeObject<Monthly>(sitem.ScheduleConfig);

                                        // Only the day-of-month of SchduleDate is compared. For
                                        // example, a SchduleDate on the 31st matches only in
                                        // months that have a 31st.
                                        bool isMonthMatch = monthConfig != null
                                                    && monthConfig.SchduleDate.Day == DateTime.Now.Day;

                                        if (isMonthMatch)
                                        {
                                            var monthdiff = monthConfig.SchduleDate.TimeOfDay - DateTime.Now.TimeOfDay;

                                            // Fires while now is 0 to 60 seconds past the
                                            // configured time of day. For example, 14:00 scheduled
                                            // and now 14:00:30 gives -0.5 min, which is inside the
                                            // window.
                                            if (monthdiff.TotalMinutes >= -1 && monthdiff.TotalMinutes <= 0)
                                            {
                                                var isAlreadyRunning = InProgress.FirstOrDefault(s => s.ScheduledItemId == sitem.Id);

                                                if (isAlreadyRunning == null)
                                                    canStart = true;
                                            }
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Child jobs run by a master job wait until the history manager
                                // reports that master job completed.
                                if (sitem.IsRunByMasterJob)
                                {
                                    if (await _migrationHistoryManager.IsMasterJobIsCompleted(sitem.ParentId))
                                    {
                                        canStart = true;
                                    }
                                }
                                else
                                {
                                    // Other child jobs wait until their parent schedule item has
                                    // status Completed. A missing parent keeps them waiting.
                                    var parent = await _migrationHistoryManager.GetScheduledItemAsync(sitem.ParentId);
                                    if (parent != null && parent.MigrationStatus == ScheduledMigrationStatus.Completed)
                                        canStart = true;
                                }
                            }

                            // Because of short-circuiting, only Teams jobs run the connection
                            // check with its lookups and network calls. A true result from it
                            // blocks the start.
                            if (canStart && (IsNotATeamsModules(sitem) || !await IsTeamJobConnectionCookiesExpired(sitem)))
                            {
                                // Only Date jobs are queued for removal. Recurring jobs stay in
                                // _scheduledMigrations and are re-evaluated on every pass.
                                if (sitem.ScheduleInterval == ScheduleInterval.Date) startedMigrations.Add(sitem.Id);
                                OnActivate();
                                sitem.MigrationStatus = ScheduledMigrationStatus.Running;
                                // LastRan feeds the hourly calculation on later passes. Because
                                // the same instance is saved right after publishing, storage and
                                // subscribers both see Running, including any MigrationConfig
                                // refreshed by the Teams check.
                                sitem.LastRan = sitem.CompletedOn = System.DateTime.Now;
                                _eventAggregator.PublishOnUIThread(sitem);
                                await _migrationHistoryManager.UpdateScheduledItemAsync(sitem);

                                // Closes the edit overlay when the open edit copy belongs to the
                                // job that just started.
                                if (SelectedScheduledItem != null && SelectedScheduledItem.Id == sitem.Id)
                                    SetOverlayVisibility(Visibility.Collapsed);

                                // This history row is local and exists to show the job in
                                // InProgress. It also travels with the job in
                                // UpdateInProgressScheduleItemMessage.
                                ScheduledHistoryView historyItem = new ScheduledHistoryView()
                                {
                                    ScheduledItemId = sitem.Id,
                                    SharePointObect = sitem.SharePointObect,
                                    StartedOn = System.DateTime.Now,
                                    MigrationModule = sitem.MigrationModule,
                                    Name = sitem.Name
                                };

                                // Once added here, later passes find the job in InProgress and
                                // skip it in the hourly, weekly and monthly checks.
                                InProgress.Add(historyItem);
                                _eventAggregator.PublishOnUIThread(new UpdateInProgressScheduleItemMessage
                                {
                                    ScheduledItem = sitem,
                                    ScheduledHistoryView = historyItem
                                }
                                        );
                            }
                        }
                    }

                    foreach (var itemId in startedMigrations)
                    {
                        _scheduledMigrations.Remove(_scheduledMigrations.FirstOrDefault(s => s.Id == itemId));
                        var removedItem = Scheduled.FirstOrDefault(s => s.Id == itemId);
                        if (removedItem != null)
                        {
                            // The job is removed from the displayed list only if it was actually
                            // shown, since Scheduled holds just ten non-Teams jobs.
                            Scheduled.Remove(Scheduled.FirstOrDefault(s => s.Id == itemId));
                        }
                    }

                    // Brings the Has flags and ShowMoreScheduled in line with the additions and
                    // removals above.
                    RefreshFlags();
                }
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }

        }

        /// <summary>
        /// This is the exact negation of IsTeamModule over the same five modules, so a new Teams
        /// module must be added to both.
        /// </summary>
        private bool IsNotATeamsModules(ScheduledItem sitem)
        {
            return sitem.MigrationModule != MigrationModule.TeamsConvertTeamstoO365 && sitem.MigrationModule != MigrationModule.Teams2FormCopy
                && sitem.MigrationModule != MigrationModule.TeamsConvertO365toTeams && sitem.MigrationModule != MigrationModule.Teams2TabsCopy
                && sitem.MigrationModule != MigrationModule.M365TeamsV2Copy;
        }
        /// <summary>
        /// Returns true, blocking the job, whenever any checked connection is expired or its check
        /// throws. It also rewrites item.MigrationConfig with the config after checking, which is
        /// saved when the item is next updated.
        /// </summary>
        private async Task<bool> IsTeamJobConnectionCookiesExpired(ScheduledItem item)
        {
            // A child Autofac scope registers this job's config both as itself and as
            // CyrenexBaseConfig, so services resolved for the check see this job's settings.
            var config = JsonConvert.DeserializeObject<MigrationConfigPackage>(item.MigrationConfig);
            // A child Autofac scope registers this job's config both as itself and as
            // CyrenexBaseConfig, so services resolved for the check see this job's settings.
            config.Scope = IoC.Get<ILifetimeScope>()
                                 .BeginLifetimeScope(builder =>
                                 {
                                     builder.RegisterInstance(config);
                                     builder.RegisterInstance(config).As<CyrenexBaseConfig>();
                                 });
            Notification srcNotification = null;
            Notification destNotification = null;
            // This replaces the history manager's config for every later call too, not only for
            // this check.
            _migrationHistoryManager.CyrenexBaseConfig = config;
            var masterJobId = await _migrationHistoryManager.GetScheduledMasterJobIdAsync(item.Id.ToString(), item.MigrationModule);
            // TeamsConvertTeamstoO365 checks a site-style source and a Microsoft destination. Form
            // and Tabs copy check Microsoft connections on both sides. The O365-to-Teams and M365
            // V2 modules check only the destination. Any other module yields no notifications and
            // returns false.
            switch (item.MigrationModule)
            {
                case MigrationModule.TeamsConvertTeamstoO365:
                    srcNotification = await CheckConnectionExpiredAndGetNotification(item.Name, ExplorerPosition.Left, config, masterJobId);
                    destNotification = await CheckMSConnectionExpiredAndGetNotification(item.Name, ExplorerPosition.Right, config, masterJobId);
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
                case MigrationModule.Teams2FormCopy:
                case MigrationModule.Teams2TabsCopy:
                    srcNotification = await CheckMSConnectionExpiredAndGetNotification(item.Name, ExplorerPosition.Left, config, masterJobId);
                    destNotification = await CheckMSConnectionExpiredAndGetNotification(item.Name, ExplorerPosition.Right, config, masterJobId);
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
                case MigrationModule.TeamsConvertO365toTeams:
                case MigrationModule.M365TeamsV2Copy:
                    destNotification = await CheckMSConnectionExpiredAndGetNotification(item.Name, ExplorerPosition.Right, config, masterJobId);
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
                default:
                    break;
            }
            if (srcNotification != null || destNotification != null)
            {
                // Compares the date part with yesterday 23:00, so notifications go out at most
                // once per calendar day. For example, last sent yesterday 18:00 gives yesterday
                // 00:00, which is earlier, so they are sent. Last sent today 08:00 gives today
                // 00:00, which is not earlier, so they are skipped.
                if (item.LastSendNotificationDate != null && item.LastSendNotificationDate.Date < DateTime.Now.Date.AddHours(-1))
                {
                    if (srcNotification != null)
                    {
                        srcNotification.Message += " ";
                        srcNotification.MasterJobId = masterJobId;
                        srcNotification.ScheduledItemId = item.Id;
                        SendNotification(srcNotification);
                    }
                    if (destNotification != null)
                    {
                        destNotification.Message += " ";
                        destNotification.MasterJobId = masterJobId;
                        destNotification.ScheduledItemId = item.Id;
                        SendNotification(destNotification);
                    }
                    // Stamping and saving here also persists the MigrationConfig refreshed by the
                    // switch above.
                    item.LastSendNotificationDate = System.DateTime.Now;
                    await _migrationHistoryManager.UpdateScheduledItemAsync(item);
                }
                // The job stays blocked even when today's notifications were already sent.
                return true;
            }
            return false;
        }

        /// <summary>
        /// For master job 42 this yields "This job requires re-authentication and the master jobId
        /// is 42 (site)", where site is the connection info passed in.
        /// </summary>
        private string GetReauthenticateMsg(int masterJobId,string connectionInfo) {
            return $"{"This job requires re-authentication and the master jobId is"} {masterJobId} ({connectionInfo})";
        }

        /// <summary>
        /// Left selects the source connection, anything else the destination. Only ModernApp
        /// connections are checked, and others count as not expired.
        /// </summary>
        private async Task<Notification> CheckConnectionExpiredAndGetNotification(string title, ExplorerPosition explorerPosition, MigrationConfigPackage config, int masterJobId)
        {
            Connection connection = explorerPosition == ExplorerPosition.Left ? config.SourceConnection : config.DestinationConnection;
            if (connection != null && connection.AuthenticationType == AuthenticationType.ModernApp)
            {
                config.Logger = MigratorClientContext.Current.CyrenexBaseConfig.Logger;
                try
                {
                    var connectionHelper = new ConnectionHelper();
                    if (await connectionHelper.IsExpired(connection, config))
                    {
                        // The title is the job name, and the message names the master job and the
                        // connection's SiteUrl.
                        return CreateAndGetNotification(title, GetReauthenticateMsg(masterJobId, connection.SiteUrl), explorerPosition);
                    }
                }
                catch (Exception ex)
                {
                    // A failing check is reported as a notification too, which makes the caller
                    // treat the job as blocked.
                    return CreateAndGetNotification(title, $"Exception details for master job {masterJobId} {connection.SiteUrl} {SKHelper.GetExceptionMessage(ex)}", explorerPosition);
                }
            }
            return null;
        }

        private async Task<Notification> CheckMSConnectionExpiredAndGetNotification(string title, ExplorerPosition explorerPosition, MigrationConfigPackage config, int masterJobId)
        {
            Connection connection = explorerPosition == ExplorerPosition.Left ? config.SourceConnection : config.DestinationConnection;
            // Only the first Microsoft connection is checked. It is read before the
            // authentication-type test.
            MicrosoftConnection microsoftConnection = connection?.MicrosoftConnections[0];
            if (connection != null && connection.AuthenticationType == AuthenticationType.ModernApp)
            {
                config.Logger = MigratorClientContext.Current.CyrenexBaseConfig.Logger;
                try
                {
                    var connectionHelper = new ConnectionHelper();
                    if (await connectionHelper.IsExpired(microsoftConnection, config))
                    {
                        return CreateAndGetNotification(title, GetReauthenticateMsg(masterJobId, microsoftConnection.DisplayableId), explorerPosition);
                    }
                }
                catch (Exception ex)
                {
                    return CreateAndGetNotification(title, $"Exception details for master job {masterJobId} {microsoftConnection.DisplayableId} {SKHelper.GetExceptionMessage(ex)}", explorerPosition);
                }
            }
            return null;
        }

        /// <summary>
        /// Every notification built here is an Error with Azure module type, stamped with the
        /// current time.
        /// </summary>
        private Notification CreateAndGetNotification(string title, string message, ExplorerPosition explorerPosition)
        {
            return new Notification()
            {
                NotificationType = NotificationType.Error,
                ModuleType = NotificationModuleType.Azure,
                Time = DateTime.Now,
                Title = title,
                ExplorerPosition = explorerPosition,
                Message = message
            };
        }

        /// <summary>
        /// A failing toast is logged and swallowed so it does not end the scheduler pass or the
        /// connection check.
        /// </summary>
        private void SendNotification(Notification notification)
        {
            try
            {
                notificationManager.NotifyScheduledItemToast(notification);
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Tab 0 uses OverlayVisibility, and every other tab uses OverlayTeamsVisibility.
        /// </summary>
        private void SetOverlayVisibility(Visibility visibility)
        {
            if (SelectedTabIndex == 0)
            {
                OverlayVisibility = visibility;
            }
            else
            {
                OverlayTeamsVisibility = visibility;

            }
        }
        /// <summary>
        /// Determines whether [is team module] [the specified migration module].
        /// </summary>
        /// <param name="migrationModule">The migration module.</param>
        /// <returns><c>true</c> if [is team module] [the specified migration module]; otherwise, <c>false</c>.</returns>
        private bool IsTeamModule(MigrationModule migrationModule)
        {
            // Same five modules that IsNotATeamsModules excludes.
            return migrationModule == MigrationModule.TeamsConvertTeamstoO365 || migrationModule == MigrationModule.Teams2FormCopy
                || migrationModule == MigrationModule.TeamsConvertO365toTeams || migrationModule == MigrationModule.Teams2TabsCopy
                || migrationModule == MigrationModule.M365TeamsV2Copy;
        }

        /// <summary>
        /// Rebuilds all four displayed lists and _scheduledMigrations. Every displayed list leaves
        /// out Teams jobs regardless of the current tab.
        /// </summary>
        private async Task GetScheduledItemsAsync(bool isInit = false)
        {
            if (isInit)
                await _migrationHistoryManager.MoveInprogressSchedulesToCompleteAsync();

            // A single history query feeds both Completed and InProgress, split by status.
            var completedItems = await _migrationHistoryManager.GetScheduledHistoriesAsync();

            // The unfiltered list replaces the scheduler's working set, Teams jobs included. Only
            // the displayed copy is filtered and capped.
            _scheduledMigrations = await _migrationHistoryManager.GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus.Scheduled);
            Scheduled = new BindableCollection<ScheduledItem>(_scheduledMigrations
                        .Where(s => !IsTeamModule(s.MigrationModule))
                        .OrderByDescending(s => s.Id)
                        .Take(10));

            Completed = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => !IsTeamModule(s.MigrationModule)
                            && s.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed).OrderByDescending(s => s.CompletedOn).Take(10));
            InProgress = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => !IsTeamModule(s.MigrationModule)
                            && s.ScheduledMigrationStatus == ScheduledMigrationStatus.Running).OrderBy(s => s.StartedOn));

            // Jobs whose schedule status is Completed feed the Expired list.
            var expiredItems = await _migrationHistoryManager.GetAllScheduledItemsAsync(ScheduledMigrationStatus.Completed);
            Expired = new BindableCollection<ScheduledItem>(expiredItems
                .Where(s => !IsTeamModule(s.MigrationModule) ).OrderByDescending(s => s.CompletedOn).Take(10));
            RefreshFlags();
        }

        private void RefreshFlags()
        {
            // Null-conditional access returns false for collections the unfinished initial load
            // has not yet created.
            HasSheduled = Scheduled?.Any() ?? false;
            HasCompleted = Completed?.Any() ?? false;
            HasRunning = InProgress?.Any() ?? false;
            HasExpired = Expired?.Any() ?? false;
            // For example, 8 non-Teams and 5 Teams jobs give 13, which is more than 10, so this is
            // true.
            ShowMoreScheduled = _scheduledMigrations.Count > 10;
        }

        public async void EditScheduledItem(MouseButtonEventArgs e, ScheduledItem editItem)
        {
            // Marking the mouse event handled stops it from bubbling further up the visual tree.
            e.Handled = true;
            // On tab 0 a job that is currently running cannot be edited.
            if (SelectedTabIndex == 0 && InProgress.FirstOrDefault(s => s.ScheduledItemId == editItem.Id) != null)
                return;
            SelectedScheduledItem = new ScheduledItem()
            {
                Id = editItem.Id,
                Name = editItem.Name,
                ScheduledDate = editItem.ScheduledDate,
                CreatedOn = editItem.CreatedOn,
                CompletedOn = editItem.CompletedOn,
                ModifiedOn = editItem.ModifiedOn,
                Comments = editItem.Comments,
                SharePointObect = editItem.SharePointObect,
                MigrationModule = editItem.MigrationModule,
                CopyOptions = editItem.CopyOptions,
                AditionalInfo = editItem.AditionalInfo,
                MigrationConfig = editItem.MigrationConfig,
                SelectedSourceItems = editItem.SelectedSourceItems,
                MigrationStatus = editItem.MigrationStatus,
                ReportId = editItem.ReportId,
                ParentId = editItem.ParentId,
                ParentName = editItem.ParentName,
                ScheduleInterval = editItem.ScheduleInterval,
                ScheduleConfig = editItem.ScheduleConfig,
                StartsFrom = editItem.StartsFrom,
                EndsOn = editItem.EndsOn,
                LastRan = editItem.LastRan,
            };
            // A new editor is built only for tab 0. Other tabs show the Teams overlay with
            // whatever TeamsScheduleJobConfiguration already holds.
            if (SelectedTabIndex == 0)
            {
                ScheduleJobConfiguration = new ScheduleConfigurationViewModel(SelectedScheduledItem) { CanShowErrorMsg = true };
                await ScheduleJobConfiguration.GetScheduledItemsAsync();
            }
            SetOverlayVisibility(Visibility.Visible);
        }

        public async void UpdateScheduledItem()
        {
            // The editor is chosen by tab, matching the one EditScheduledItem opened.
            ScheduleConfigurationViewModel job;
            if (SelectedTabIndex == 0)
            {
                job = ScheduleJobConfiguration;
            }
            else
            {
                job = TeamsScheduleJobConfiguration;
            }
            // With no job chosen for editing there is nothing to save.
            if (job != null && SelectedScheduledItem != null && job.IsValidDate())
            {
                try
                {
                    // A parent link is kept only for Date jobs with a chosen parent. Every other
                    // combination clears it, so a recurring job is always a root job.
                    if (job.SelectedInterval == ScheduleInterval.Date && job.ScheduleParent != null)
                    {
                        SelectedScheduledItem.ParentId = job.ScheduleParent.Id;
                        SelectedScheduledItem.ParentName = job.ScheduleParent.Title;
                    }
                    else
                    {
                        SelectedScheduledItem.ParentId = 0;
                        SelectedScheduledItem.ParentName = string.Empty;
                    }
                    // Saving a Completed job sets it back to Scheduled. This lets an expired job
                    // be rescheduled by editing its dates.
                    if (SelectedScheduledItem.MigrationStatus == ScheduledMigrationStatus.Completed) SelectedScheduledItem.MigrationStatus = ScheduledMigrationStatus.Scheduled;
                    SelectedScheduledItem.Name = job.ScheduleName;
                    SelectedScheduledItem.ScheduledDate = job.ScheduledDate;
                    SelectedScheduledItem.ScheduleInterval = job.SelectedInterval;
                    SelectedScheduledItem.ScheduleConfig = job.ScheduleConfig;
                    SelectedScheduledItem.StartsFrom = job.StartFrom;
                    SelectedScheduledItem.EndsOn = job.EndsOn;
                    SelectedScheduledItem.ModifiedOn = System.DateTime.Now;
                    await _migrationHistoryManager.UpdateScheduledItemAsync(SelectedScheduledItem);

                    // After saving, all lists reload so the edited job appears in the right place.
                    // If the save throws, the error is logged and the overlay stays open.
                    await GetScheduledItemsAsync();

                    SetOverlayVisibility(Visibility.Collapsed);
                }
                catch (Exception ex)
                {
                    MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                }
            }
        }
        /// <summary>
        /// Closes the updating.
        /// </summary>
        public void CloseUpdating()
        {
            SetOverlayVisibility(Visibility.Collapsed);
        }

        public async void DeleteScheduledItem(ScheduledItem deleteItem)
        {
            try
            {
                // On tab 0 a running job cannot be deleted. The confirm dialog appears only after
                // this check.
                if (SelectedTabIndex == 0 && InProgress.FirstOrDefault(s => s.ScheduledItemId == deleteItem.Id) != null)
                    return;
                var result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
                if (result == MetroDialogResult.Ok)
                {
                    int deletedCount = await _migrationHistoryManager.DeleteScheduledItemAsync(deleteItem);
                    // Local lists change only when the manager reports at least one deleted row.
                    if (deletedCount > 0)
                    {
                        _scheduledMigrations.Remove(_scheduledMigrations.FirstOrDefault(s => s.Id == deleteItem.Id));
                        switch (deleteItem.MigrationStatus)
                        {
                            case ScheduledMigrationStatus.Scheduled:
                                // GetItems picks Teams or non-Teams jobs by the current tab, so
                                // this list follows the tab.
                                Scheduled = new BindableCollection<ScheduledItem>(GetItems());

                                break;
                            case ScheduledMigrationStatus.Completed:

                                var expiredItems = await _migrationHistoryManager.GetAllScheduledItemsAsync(ScheduledMigrationStatus.Completed);
                                // The expired list is refetched only on tab 0. On other tabs only
                                // the flags refresh.
                                if (SelectedTabIndex == 0) Expired = new BindableCollection<ScheduledItem>(expiredItems
                                    .Where(s => !IsTeamModule(s.MigrationModule)).OrderByDescending(s => s.CompletedOn).Take(10));

                                break;
                            default:
                                break;
                        }
                        RefreshFlags();
                    }
                }
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Ten newest jobs by Id from _scheduledMigrations. Tab 0 takes non-Teams jobs and any
        /// other tab takes Teams jobs.
        /// </summary>
        private IEnumerable<ScheduledItem> GetItems()
        {
            if (SelectedTabIndex == 0)
                return _scheduledMigrations
                        .Where(s => !IsTeamModule(s.MigrationModule))
                        .OrderByDescending(s => s.Id)
                        .Take(10);
            else return _scheduledMigrations
                        .Where(s => IsTeamModule(s.MigrationModule))
                        .OrderByDescending(s => s.Id)
                        .Take(10);
        }

        /// <summary>
        /// Fetches the schedule item behind the history row and publishes it together with the
        /// row's history form. A null selection is ignored.
        /// </summary>
        public async Task OpenSession(ScheduledHistoryView selectedItem)
        {
            if (selectedItem != null)
            {
                var scheduledItem = await _migrationHistoryManager.GetScheduledItemAsync(selectedItem.ScheduledItemId);

                _eventAggregator.PublishOnCurrentThread(new OpenScheduledSession(scheduledItem, selectedItem.ToHistory()));
            }
        }

        public void OpenScheduledHistory(ScheduledItem scheduledItem)
        {
            _eventAggregator.PublishOnCurrentThread(new OpenScheduledHistoryMessage(scheduledItem));
        }

        public void MoreExpired()
        {
            // Opens the full list for the Expired status, though the Expired preview here comes
            // from Completed-status schedule items.
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Expired));
        }

        public void MoreScheduled()
        {
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Scheduled));
        }

        public void MoreCompleted()
        {
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Completed));
        }


        /// <summary>
        /// Refreshes only the scheduler's working list. Displayed lists and flags stay as they are,
        /// and on failure the old list is kept.
        /// </summary>
        private async Task GetOnlyScheduledItems()
        {
            try
            {
                _scheduledMigrations = await _migrationHistoryManager.GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus.Scheduled);
            }
            catch (Exception e)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(e);
            }
        }

        #region Handlers

        public async void Handle(UpdateScheduledMigrationsMessage message)
        {
            // Moving expired jobs to complete first means they land in Expired when the lists
            // reload.
            await _migrationHistoryManager.MoveExpiredJobsToCompleteAsync();
            await GetScheduledItemsAsync();
        }

        public async void Handle(UpdateTeamsJobsMessage message)
        {
            // Teams updates only refresh the list the scheduler walks.
            await GetOnlyScheduledItems();
        }

        public void Handle(NavigateToTeamsScheduleView message)
        {
            // Both values are set before SelectedTabIndex, because its setter runs
            // OpenScheduledMasterJob, which reads them.
            OpenScheduledJob = true;
            ScheduleMasterItem = message.ScheduleMasterItem;
            SelectedTabIndex = 1; 
        }
        #endregion
    }
}

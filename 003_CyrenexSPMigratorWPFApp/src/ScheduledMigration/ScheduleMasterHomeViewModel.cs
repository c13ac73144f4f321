/*
 * Shows one schedule master item (a plan) as groups keyed by job name, each holding that name's
 * scheduled items, running runs and up to three completed runs. ScheduleMasterItem must be set
 * before GetScheduledItemsAsync, which reads histories and items from IMigrationHistoryManager and
 * rebuilds Scheduled and the cache _scheduledMigrations. Edit, settings and delete actions only
 * publish OpenScheduleItemOperationMessage; the actual save or delete happens when
 * UpdateScheduledItem or StartDeletingScheduleItems is called, and these read state left behind by
 * the action (SelectedScheduledItem, IsEditingMultipleSchedules, SelectedItems, the IsChecked
 * flags). Both persist, reload the groups and, for saves, publish plan totals through
 * UpdateMasterJobStatus, as the run-started and run-completed handlers also do.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public partial class ScheduleMasterHomeViewModel : Screen, IHandle<CloseAddDialogMessage>, IHandle<UpdateInProgressScheduleItemMessage>,
        IHandle<ScheduledMigrationCompletedMessage>
    {
        #region Fields

        /// <summary>
        /// Groups shown by the view, one per distinct job name, rebuilt from scratch by every
        /// GetScheduledItemsAsync call.
        /// </summary>
        BindableCollection<ScheduledJobInfoViewModel> scheduled;
        ScheduleMasterItem scheduleMasterItem;
        bool hasScheduled;
        bool hasRunning;
        bool hasCompleted;
        bool hasExpired;
        Visibility overlayVisibility;

        /// <summary>
        /// holds schedule master job scheduler
        /// </summary>
        Timer _scheduler;

        /// <summary>
        /// holds scheduled master jobs
        /// </summary>
        List<ScheduledItem> _scheduledMigrations;

        /// <summary>
        /// holds the selected schedule item
        /// </summary>
        ScheduledItem selectedScheduledItem;
        /// <summary>
        /// Backing field for ScheduleJobConfiguration; nothing in this class reads it, but a
        /// binding can.
        /// </summary>
        ScheduleConfigurationViewModel scheduleJobConfiguration;
        Visibility settingsViewVisibility = Visibility.Collapsed;
        SPToTeamsSettingsViewModel spToTeamsSettingsViewModel;
        TeamsToTeamsSettingsViewModel teamsToTeamsSettingsViewModel;
        Visibility teamsToTeamsViewVisibility = Visibility.Collapsed;
        Visibility jobsVisibility = Visibility.Visible;
        /// <summary>
        /// True when the plan's cached scheduled items number more than 10, set by RefreshFlags.
        /// </summary>
        bool showMoreScheduled;

        /// <summary>
        /// Gets or sets the Id of the viewModel
        /// </summary>
        Guid _viewModelId;

        /// <summary>
        /// Whether any scheduled item in any group is checked; recomputed by Checked and at the end
        /// of UpdateScheduledItem.
        /// </summary>
        bool isAnyItemSelected;
        List<string> scheduleActions;
        /// <summary>
        /// Filter applied by ScheduleActionChanged to every group's ScheduledJobs.
        /// </summary>
        ScheduledType selectedAction;
        /// <summary>
        /// 0 selects the first tab; SetOverlayVisibility and EditScheduledItem branch on this
        /// value.
        /// </summary>
        int selectedTabIndex = 0;
        string header;
        string headerImage;
        string jobsCountMsg;
        Visibility overlayTeamsVisibility = Visibility.Collapsed;

        #endregion

        #region Properties

        public BindableCollection<ScheduledJobInfoViewModel> Scheduled
        {
            get { return scheduled; }
            set { scheduled = value; NotifyOfPropertyChange(() => Scheduled); }
        }
        /// <summary>
        /// The plan this screen shows; setting it also sets the tab title, so the value must not be
        /// null.
        /// </summary>
        public ScheduleMasterItem ScheduleMasterItem
        {
            get { return scheduleMasterItem; }
            set
            {
                scheduleMasterItem = value;
                // The tab title is built by formatting SKConstant.ScheduledMasterJobTabName with
                // the plan's Id.
                DisplayName = string.Format(SKConstant.ScheduledMasterJobTabName, value.Id);
                NotifyOfPropertyChange(() => ScheduleMasterItem);
            }
        }
        /// <summary>
        /// Always false, so bindings can tell this per-plan screen apart from a home view.
        /// </summary>
        public bool IsHomeView { get { return false; } }
        /// <summary>
        /// True when Scheduled holds at least one group; kept current by RefreshFlags.
        /// </summary>
        public bool HasSheduled
        {
            get { return hasScheduled; }
            set { hasScheduled = value; NotifyOfPropertyChange(() => HasSheduled); }
        }
        public bool HasRunning
        {
            get { return hasRunning; }
            set { hasRunning = value; NotifyOfPropertyChange(() => HasRunning); }
        }
        public bool HasCompleted
        {
            get
            {
                return hasCompleted;
            }

            set
            {
                hasCompleted = value;
                NotifyOfPropertyChange(() => HasCompleted);
            }
        }
        public bool HasExpired
        {
            get
            {
                return hasExpired;
            }

            set
            {
                hasExpired = value;
                NotifyOfPropertyChange(() => HasExpired);
            }
        }
        IEventAggregator _eventAggregator { get; set; }

        IMigrationHistoryManager _migrationHistoryManager { get; set; }
        IMetroDialogManager _dialogManager { get; set; }

        public Visibility OverlayVisibility
        {
            get
            {
                return overlayVisibility;
            }
            set
            {
                overlayVisibility = value;
                NotifyOfPropertyChange(() => OverlayVisibility);
            }
        }
        /// <summary>
        /// Working copy made by SetSelectedScheduledItem; a single-item save in UpdateScheduledItem
        /// writes this object, not the one shown in the list.
        /// </summary>
        public ScheduledItem SelectedScheduledItem { get { return selectedScheduledItem; } set { selectedScheduledItem = value; NotifyOfPropertyChange(() => SelectedScheduledItem); } }
        public ScheduleConfigurationViewModel ScheduleJobConfiguration { get { return scheduleJobConfiguration; } set { scheduleJobConfiguration = value; NotifyOfPropertyChange(() => ScheduleJobConfiguration); } }
        public SPToTeamsSettingsViewModel SPToTeamsSettingsViewModel
        {
            get { return spToTeamsSettingsViewModel; }
            set
            {
                spToTeamsSettingsViewModel = value;
                NotifyOfPropertyChange(() => SPToTeamsSettingsViewModel);
            }
        }
        public TeamsToTeamsSettingsViewModel TeamsToTeamsSettingsViewModel
        {
            get { return teamsToTeamsSettingsViewModel; }
            set
            {
                teamsToTeamsSettingsViewModel = value;
                NotifyOfPropertyChange(() => TeamsToTeamsSettingsViewModel);
            }
        }
        /// <summary>
        /// Shares the settingsViewVisibility field; the close handler collapses it after the
        /// SharePoint-to-Teams settings dialog closes.
        /// </summary>
        public Visibility SPToTeamsSettingsViewVisibility
        {
            get { return settingsViewVisibility; }
            set { settingsViewVisibility = value; NotifyOfPropertyChange(() => SPToTeamsSettingsViewVisibility); }
        }
        public Visibility TeamsToTeamsViewVisibility
        {
            get { return teamsToTeamsViewVisibility; }
            set { teamsToTeamsViewVisibility = value; NotifyOfPropertyChange(() => TeamsToTeamsViewVisibility); }
        }
        /// <summary>
        /// Made visible again by the close handler after any settings dialog for this screen
        /// closes.
        /// </summary>
        public Visibility JobsVisibility
        {
            get { return jobsVisibility; }
            set { jobsVisibility = value; NotifyOfPropertyChange(() => JobsVisibility); }
        }
        public bool ShowMoreScheduled
        {
            get { return showMoreScheduled; }
            set { showMoreScheduled = value; NotifyOfPropertyChange(() => ShowMoreScheduled); }
        }
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set { selectedTabIndex = value; NotifyOfPropertyChange(() => SelectedTabIndex); }
        }
        public Visibility OverlayTeamsVisibility
        {
            get { return overlayTeamsVisibility; }
            set
            {
                overlayTeamsVisibility = value;
                NotifyOfPropertyChange(() => OverlayTeamsVisibility);
            }
        }

        public bool IsAnyItemSelected
        {
            get { return isAnyItemSelected; }
            set
            {
                isAnyItemSelected = value;
                NotifyOfPropertyChange(() => IsAnyItemSelected);
            }
        }

        /// <summary>
        /// Set by EditScheduledItems when more than one item is checked; UpdateScheduledItem reads
        /// it to choose between editing all checked items and editing SelectedScheduledItem, then
        /// resets it in its finally block.
        /// </summary>
        public bool IsEditingMultipleSchedules { get; set; }

        public List<string> ScheduleActions { get { return scheduleActions; } set { scheduleActions = value; NotifyOfPropertyChange(() => ScheduleActions); } }
        public ScheduledType SelectedAction { get { return selectedAction; } set { selectedAction = value; NotifyOfPropertyChange(() => SelectedAction); } }
        /// <summary>
        /// Header, HeaderImage and JobsCountMsg are filled by PrepareHeader according to the plan's
        /// migration module.
        /// </summary>
        public string Header { get { return header; } set { header = value; NotifyOfPropertyChange(() => Header); } }
        public string HeaderImage { get { return headerImage; } set { headerImage = value; NotifyOfPropertyChange(() => HeaderImage); } }
        public string JobsCountMsg { get { return jobsCountMsg; } set { jobsCountMsg = value; NotifyOfPropertyChange(() => JobsCountMsg); } }

        #endregion

        /// <summary>
        /// The dependencies are kept for the whole screen lifetime; the history manager is the only
        /// store this class reads from and writes to.
        /// </summary>
        public ScheduleMasterHomeViewModel(IEventAggregator eventAggregator,
            IMigrationHistoryManager historyManager, IMetroDialogManager dialogManager)
        {
            _migrationHistoryManager = historyManager;
            _eventAggregator = eventAggregator;
            // A fresh id per instance; the CloseAddDialogMessage handler ignores any message whose
            // ViewModelId is different, so two open plan tabs do not react to each other's
            // dialogs.
            _viewModelId = Guid.NewGuid();
            _dialogManager = dialogManager;

            // Interval is in milliseconds, so 60000 is one minute.
            _scheduler = new Timer() { Interval = 60000 };
            _scheduler.Start();

            OverlayVisibility = Visibility.Collapsed;
            // Subscribing registers the three IHandle implementations, so run-start,
            // run-completion and dialog-close messages reach this instance from here on.
            _eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Tab 0 uses OverlayVisibility and any other tab index uses OverlayTeamsVisibility, so
        /// callers need not know which tab is active.
        /// </summary>
        void SetOverlayVisibility(Visibility visibility)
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
        /// With isInit true, runs still marked in progress for this module are first moved to
        /// completed, then everything is read again; a later call without the flag only reads.
        /// </summary>
        public async Task GetScheduledItemsAsync(bool isInit = false)
        {
            try
            {
                if (isInit)
                    await _migrationHistoryManager.MoveInprogressSchedulesToCompleteAsync(ScheduleMasterItem.MigrationModule);

                // All scheduled histories are fetched and then narrowed in memory to this plan's
                // module and item ids.
                var completedItems = await _migrationHistoryManager.GetScheduledHistoriesAsync();

                completedItems = completedItems.Where(s => s.MigrationModule == ScheduleMasterItem.MigrationModule && ScheduleMasterItem.ScheduledItemsIds.Any(id => id == s.ScheduledItemId)).ToList();

                // The plan's own items are cached here; RefreshFlags, StartDeletingScheduleItems
                // and the run-started handler use this list.
                _scheduledMigrations = await _migrationHistoryManager.GetScheduledItemsAsync(ScheduleMasterItem.MigrationModule,
                    ScheduleMasterItem.ScheduledItemsIds);

                // Completed runs are ordered newest first and in-progress runs oldest first, so
                // later additions follow display order.
                BindableCollection<ScheduledHistoryView> completed = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => s.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed)
                    .OrderByDescending(s => s.CompletedOn));
                BindableCollection<ScheduledHistoryView> inProgress = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => s.ScheduledMigrationStatus == ScheduledMigrationStatus.InProgress)
                    .OrderBy(s => s.StartedOn));

                // A new collection replaces the old one, so any view models and IsChecked flags
                // from the previous load are dropped.
                Scheduled = new BindableCollection<ScheduledJobInfoViewModel>();
                // First pass: one group per distinct item name, matched with EqualInvariant,
                // holding every scheduled item with that name plus that name's running and
                // completed runs.
                foreach (var item in _scheduledMigrations.ToList())
                {
                    if (Scheduled.Count == 0 || !Scheduled.Any(s => s.JobName.EqualInvariant(item.Name)))
                    {
                        // Sorting completed runs by descending Id keeps the three highest ids;
                        // with ids 9, 8, 7, 6 and 5 the group shows 9, 8 and 7 and
                        // HasMoreCompletedJob is true.
                        var jobs = completedItems.Where(s => s.Name.EqualInvariant(item.Name) && s.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed)
                                    .OrderByDescending(s => s.Id).ToList();
                        var job = new ScheduledJobInfoViewModel()
                        {
                            JobName = item.Name,
                            HasMoreCompletedJob = jobs.Count > 3,
                            ScheduledJobs = new BindableCollection<ScheduledItemViewModel>(_scheduledMigrations.Where(s => s.Name.EqualInvariant(item.Name)).Select(s => CreateScheduledItemViewModel(s))),
                            InProgressJobs = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => s.Name.EqualInvariant(item.Name) && s.ScheduledMigrationStatus == ScheduledMigrationStatus.InProgress)
                                                .OrderBy(s => s.StartedOn)),
                            CompletedJobs = new BindableCollection<ScheduledHistoryView>(jobs.Count <= 3 ? jobs : jobs.Take(3))
                        };
                        // rawScheduledJobs keeps the unfiltered list, which ScheduleActionChanged
                        // uses to rebuild ScheduledJobs for each filter.
                        job.rawScheduledJobs = new List<ScheduledItemViewModel>(job.ScheduledJobs);
                        Scheduled.Add(job);
                    }
                }

                // Second pass: running runs whose name has no group yet, such as runs of items no
                // longer in the plan list, get a group holding only runs; a run is added to an
                // existing group only if that group lacks its id.
                foreach (var item in inProgress)
                {
                    if (Scheduled.Count == 0 || !Scheduled.Any(s => s.JobName.EqualInvariant(item.Name)))
                    {
                        var job = new ScheduledJobInfoViewModel()
                        {
                            JobName = item.Name,
                            InProgressJobs = new BindableCollection<ScheduledHistoryView>(completedItems.Where(s => s.Name.EqualInvariant(item.Name) && s.ScheduledMigrationStatus == ScheduledMigrationStatus.InProgress)
                                                .OrderBy(s => s.StartedOn))
                        };
                        Scheduled.Add(job);
                    }
                    else
                    {
                        var job = Scheduled.FirstOrDefault(s => s.JobName.EqualInvariant(item.Name) && !s.InProgressJobs.Any(i => i.Id == item.Id));
                        if (job != null)
                        {
                            job.InProgressJobs.Add(item);
                        }
                    }
                }

                // Third pass does the same for completed runs; when a matching group already shows
                // three, it only sets HasMoreCompletedJob instead of adding a fourth.
                foreach (var item in completed)
                {
                    if (Scheduled.Count == 0 || !Scheduled.Any(s => s.JobName.EqualInvariant(item.Name)))
                    {
                        var jobs = completedItems.Where(s => s.Name.EqualInvariant(item.Name) && s.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed)
                                .OrderByDescending(s => s.Id);
                        var job = new ScheduledJobInfoViewModel()
                        {
                            JobName = item.Name,
                            HasMoreCompletedJob = jobs.Count() > 3,
                            CompletedJobs = new BindableCollection<ScheduledHistoryView>(jobs.Count() <= 3 ? jobs : jobs.Take(3))
                        };
                        Scheduled.Add(job);
                    }
                    else
                    {
                        var job = Scheduled.FirstOrDefault(s => s.JobName.EqualInvariant(item.Name) && !s.CompletedJobs.Any(i => i.Id == item.Id));
                        if (job != null)
                        {
                            if (job.CompletedJobs.Count == 3)
                            {
                                job.HasMoreCompletedJob = true;
                            }
                            else
                                job.CompletedJobs.Add(item);
                        }
                    }
                }
                // The header and flags are refreshed after all three passes, so JobsCountMsg
                // counts groups, not individual items.
                PrepareHeader(ScheduleMasterItem.MigrationModule);
                RefreshFlags();

            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers continue with whatever
                // Scheduled holds at that point.
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }

        }

        /// <summary>
        /// A module not listed here leaves Header, HeaderImage and JobsCountMsg at their previous
        /// values.
        /// </summary>
        private void PrepareHeader(MigrationModule migrationModule)
        {
            switch (migrationModule)
            {
                case MigrationModule.SPToTeams:
                case MigrationModule.TeamsToTeams:
                    Header = "Teams";
                    HeaderImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Team.png";
                    // For example, two job names in the plan give "This plan has 2 Team(s)
                    // scheduled".
                    JobsCountMsg = string.Format("This plan has {0} Team(s) scheduled", Scheduled.Count);
                    break;
                case MigrationModule.SPToSP:
                    Header = "Libraries";
                    HeaderImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Library.png";
                    JobsCountMsg = string.Format("This plan has {0} Libraries scheduled", Scheduled.Count);
                    break;
                case MigrationModule.SPtoSlack:
                case MigrationModule.SlackToSlack:
                case MigrationModule.FSToSlack:
                    Header = "Slack";
                    HeaderImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/slack48.png";
                    JobsCountMsg = string.Format("This plan has {0} channels scheduled", Scheduled.Count);
                    break;
            }
        }

        /// <summary>
        /// Marks the wheel event handled and raises a copy on the sender's parent, so a nested
        /// control passes scrolling to its container; sender must be a Control whose Parent is a
        /// UIElement.
        /// </summary>
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }
        /// <summary>
        /// Each item view model records whether its config uses browser-based authentication, which
        /// later decides whether cookie expiry is checked.
        /// </summary>
        ScheduledItemViewModel CreateScheduledItemViewModel(ScheduledItem s)
        {
            return new ScheduledItemViewModel() { ScheduledItem = s, IsBrowserAuth = IsBrowserAuthentication(s) };
        }


        /// <summary>
        /// Parses the item's MigrationConfig JSON and returns true when either the source or the
        /// destination connection is browser-based; a parse error or any other exception is logged
        /// and gives false.
        /// </summary>
        bool IsBrowserAuthentication(ScheduledItem s)
        {
            try
            {
                var config = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(s.MigrationConfig);
                return (config.SourceConnection != null && config.SourceConnection.AuthenticationType == AuthenticationType.BrowserBased) ||
                    (config.DestinationConnection != null && config.DestinationConnection.AuthenticationType == AuthenticationType.BrowserBased);
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// The argument is not used; selection is recomputed across every group so unchecking one
        /// item cannot clear the flag while others remain checked.
        /// </summary>
        public void Checked(ScheduledItemViewModel obj)
        {
            //If object selection is changed
            if (Scheduled != null)
                IsAnyItemSelected = Scheduled.Any(s => s.ScheduledJobs.Any(p => p.IsChecked));
        }

        /// <summary>
        /// Assumes both Scheduled and _scheduledMigrations have been loaded; for example 11 cached
        /// items set ShowMoreScheduled, 10 do not.
        /// </summary>
        void RefreshFlags()
        {
            HasSheduled = (Scheduled?.Any()).Value;
            ShowMoreScheduled = _scheduledMigrations.Count > 10;
        }
        /// <summary>
        /// Single-item edit from an item's menu: the menu is closed and the routed event marked
        /// handled before any check, so the click does not reach other handlers even when the edit
        /// is refused.
        /// </summary>
        public void EditScheduledItem(RoutedEventArgs e, ScheduledItemViewModel scheduledItemViewModel)
        {
            var editItem = scheduledItemViewModel.ScheduledItem;
            scheduledItemViewModel.IsMenuButtonChecked = false;
            e.Handled = true;
            if (MigratorClientContext.Current.IsLicenseExpired)
                return;

            // On the first tab an item that has a running run cannot be edited; on other tabs this
            // check is skipped.
            if (SelectedTabIndex == 0 && Scheduled.Any(s => s.InProgressJobs.Any(p => p.ScheduledItemId == editItem.Id)))
                return;

            SetSelectedScheduledItem(editItem);
            // SetSelectedScheduledItem does not copy IsParentJobIsMasterJob, so it is carried over
            // here.
            SelectedScheduledItem.IsParentJobIsMasterJob = editItem.IsParentJobIsMasterJob;
            // Only the id travels in the message; the later save in UpdateScheduledItem uses
            // SelectedScheduledItem set above.
            _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
            {
                ScheduledItemOperation = ScheduledItemOperation.EditSchedule,
                ScheduleMasterItem = ScheduleMasterItem,
                SelectedScheduleItemIds = new List<int>() { SelectedScheduledItem.Id }
            });
        }
        /// <summary>
        /// Every item's IsInQueue is overwritten: ids in the list set it and all others clear it,
        /// so an empty list clears every label.
        /// </summary>
        public void UpdateLabelForQueuedItems(IEnumerable<int> scheduledItemIds)
        {
            foreach (var jobVM in Scheduled)
            {
                foreach (var sitem in jobVM.ScheduledJobs)
                {
                    sitem.IsInQueue = scheduledItemIds.Any(id => id == sitem.ScheduledItem.Id);
                }
            }
        }
        /// <summary>
        /// Field-by-field copy into a new ScheduledItem; properties not listed keep their defaults,
        /// and a null item throws.
        /// </summary>
        void SetSelectedScheduledItem(ScheduledItem item)
        {
            SelectedScheduledItem = new ScheduledItem()
            {
                Id = item.Id,
                Name = item.Name,
                ScheduledDate = item.ScheduledDate,
                CreatedOn = item.CreatedOn,
                CompletedOn = item.CompletedOn,
                ModifiedOn = item.ModifiedOn,
                Comments = item.Comments,
                SharePointObect = item.SharePointObect,
                MigrationModule = item.MigrationModule,
                CopyOptions = item.CopyOptions,
                AditionalInfo = item.AditionalInfo,
                MigrationConfig = item.MigrationConfig,
                SelectedSourceItems = item.SelectedSourceItems,
                MigrationStatus = item.MigrationStatus,
                ReportId = item.ReportId,
                ParentId = item.ParentId,
                ParentName = item.ParentName,
                ScheduleInterval = item.ScheduleInterval,
                ScheduleConfig = item.ScheduleConfig,
                StartsFrom = item.StartsFrom,
                EndsOn = item.EndsOn,
                LastRan = item.LastRan
            };
        }
        /// <summary>
        /// Multi-select edit: collects the ids of every checked item across all groups; with none
        /// checked nothing happens.
        /// </summary>
        public void EditScheduledItems()
        {
            if (MigratorClientContext.Current.IsLicenseExpired)
                return;
            List<int> selectedScheduleItemsIds = new List<int>();
            foreach (var scheduleItem in Scheduled)
            {
                selectedScheduleItemsIds.AddRange(scheduleItem.ScheduledJobs.Where(s => s.IsChecked).Select(s => s.ScheduledItem.Id));
            }

            if (selectedScheduleItemsIds.Count > 0)
            {
                try
                {
                    // Exactly one checked item goes through SetSelectedScheduledItem like a single
                    // edit, so FirstOrDefault cannot return null here.
                    if (selectedScheduleItemsIds.Count == 1)
                    {
                        List<ScheduledItem> selectedScheduledItems = new List<ScheduledItem>();
                        foreach (var scheduleItem in Scheduled)
                        {
                            selectedScheduledItems.AddRange(scheduleItem.ScheduledJobs.Where(s => s.IsChecked).Select(s => s.ScheduledItem));
                        }

                        SetSelectedScheduledItem(selectedScheduledItems.FirstOrDefault());
                    }
                    else
                    {
                        // With two or more checked items, UpdateScheduledItem will later rewrite
                        // every checked item instead of SelectedScheduledItem.
                        IsEditingMultipleSchedules = true;
                    }

                    // If any selected item has a running run the whole edit is refused and the
                    // multi-edit flag is cleared again; this check applies on every tab.
                    if (Scheduled.Any(s => s.InProgressJobs.Any(p => selectedScheduleItemsIds.Any(id => id == p.ScheduledItemId))))
                    {
                        IsEditingMultipleSchedules = false;
                        return;
                    }
                    _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
                    {
                        ScheduledItemOperation = ScheduledItemOperation.EditSchedule,
                        ScheduleMasterItem = ScheduleMasterItem,
                        SelectedScheduleItemIds = selectedScheduleItemsIds
                    });
                }
                catch (Exception ex)
                {
                    MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Returns whether a browser-based cookie has expired and on which side; the tuple starts
        /// as (false, Source), and both checks failing give Both.
        /// </summary>
        private async Task<Tuple<bool, ConnectionPosition>> IsBrowserAuthConnectionCookieExpiredAsync(ScheduledItem scheduledItem)
        {
            ConnectionPosition connectionPosition = ConnectionPosition.Source;

            MigrationConfigPackage config = null;
            bool isExpired = false;
            if (config == null)
            {
                // The item's stored JSON is parsed fresh so the checks work on their own config
                // object.
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(scheduledItem.MigrationConfig);
                // A child lifetime scope registers this config both as MigrationConfigPackage and
                // as CyrenexBaseConfig, so services resolved inside it get this item's config.
                config.Scope = IoC.Get<Autofac.ILifetimeScope>().BeginLifetimeScope((builder) =>
                {
                    builder.RegisterInstance<MigrationConfigPackage>(config);
                    builder.RegisterInstance<MigrationConfigPackage>(config).As<CyrenexBaseConfig>();
                });
            }
            // A one-time item whose date is already past is never checked and returns (false,
            // Source).
            if (!(scheduledItem.ScheduleInterval == ScheduleInterval.Once && scheduledItem.ScheduledDate.CompareTo(DateTime.Now) < 0) ||
                (scheduledItem.ScheduleInterval != ScheduleInterval.Once && scheduledItem.EndsOn > DateTime.Now && scheduledItem.StartsFrom.AddDays(-1).Date <= DateTime.Now.Date))
            {

                ConnectionHelper connectionHelper = new ConnectionHelper();
                switch (config.MigrationModule)
                {
                    case MigrationModule.SPToSP:

                        // For SharePoint-to-SharePoint the source connection itself is checked,
                        // while the destination is checked through its first MicrosoftConnection,
                        // so that list must not be empty.
                        if (await IsExpiredConnection(config, config.SourceConnection))
                        {
                            connectionPosition = ConnectionPosition.Source;
                            isExpired = true;
                        }
                        if (await IsExpiredMSConnection(config, config.DestinationConnection, config.DestinationConnection.MicrosoftConnections.ElementAt(0)))
                        {
                            // Example: source expired sets (true, Source); destination then also
                            // expired turns it into (true, Both); only the destination expired
                            // gives (true, Destination).
                            connectionPosition = isExpired ? ConnectionPosition.Both : ConnectionPosition.Destination;
                            isExpired = true;
                        }
                        // The config, including anything the checks changed on it, is serialized
                        // back into the item's MigrationConfig.
                        scheduledItem.MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                        break;
                    case MigrationModule.SPToTeams:
                    case MigrationModule.TeamsToTeams:
                        if (await IsExpiredMSConnection(config, config.SourceConnection, config.SourceConnection.MicrosoftConnections.ElementAt(0)))
                        {
                            connectionPosition = ConnectionPosition.Source;
                            isExpired = true;
                        }
                        if (await IsExpiredMSConnection(config, config.DestinationConnection, config.DestinationConnection.MicrosoftConnections.ElementAt(0)))
                        {
                            connectionPosition = isExpired ? ConnectionPosition.Both : ConnectionPosition.Destination;
                            isExpired = true;
                        }
                        scheduledItem.MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                        break;
                    // The Slack modules check only the destination; isExpired is still false at
                    // this point, so the result is Destination or no expiry.
                    case MigrationModule.SPtoSlack:
                    case MigrationModule.SlackToSlack:
                    case MigrationModule.FSToSlack:
                        if (await IsExpiredMSConnection(config, config.DestinationConnection, config.DestinationConnection.MicrosoftConnections.ElementAt(0)))
                        {
                            connectionPosition = isExpired ? ConnectionPosition.Both : ConnectionPosition.Destination;
                            isExpired = true;
                        }
                        scheduledItem.MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                        break;
                }
            }
            return new Tuple<bool, ConnectionPosition>(isExpired, connectionPosition);
        }

        /// <summary>
        /// Only a non-null browser-based connection is checked; any other connection counts as not
        /// expired, while an exception during the check is logged and counts as expired.
        /// </summary>
        private async Task<bool> IsExpiredConnection(MigrationConfigPackage config, Connection connection)
        {
            // The client's logger is set on the config before the check so the helper and the
            // catch block can log through it.
            config.Logger = MigratorClientContext.Current.CyrenexBaseConfig.Logger;
            if (connection != null && connection.AuthenticationType == AuthenticationType.BrowserBased)
            {
                try
                {
                    ConnectionHelper connectionHelper = new ConnectionHelper();
                    return await connectionHelper.IsExpired(connection, config);
                }
                catch (Exception ex)
                {
                    config.Logger.LogException(ex);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same rules as IsExpiredConnection, but expiry is tested on the given MicrosoftConnection
        /// while the authentication type is read from the outer connection.
        /// </summary>
        private async Task<bool> IsExpiredMSConnection(MigrationConfigPackage config, Connection connection, MicrosoftConnection microsoftConnection)
        {
            config.Logger = MigratorClientContext.Current.CyrenexBaseConfig.Logger;
            if (connection != null && connection.AuthenticationType == AuthenticationType.BrowserBased)
            {
                try
                {
                    ConnectionHelper connectionHelper = new ConnectionHelper();
                    return await connectionHelper.IsExpired(microsoftConnection, config);
                }
                catch (Exception ex)
                {
                    config.Logger.LogException(ex);
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Saves the edit dialog's schedule values, reloads the groups, checks cookie expiry for
        /// browser-based items and publishes the plan totals; it relies on the state set by
        /// EditScheduledItem or EditScheduledItems.
        /// </summary>
        public async Task UpdateScheduledItem(ScheduleConfigurationViewModel jobVM, ScheduleMasterItem scheduleMasterItem)
        {
            try
            {
                List<ScheduledItem> selectedScheduledItems = new List<ScheduledItem>();

                if (IsEditingMultipleSchedules)
                {
                    // Checked items are read from the current groups, so the selection must not
                    // have been reloaded since EditScheduledItems ran.
                    foreach (var scheduleItem in Scheduled)
                    {
                        selectedScheduledItems.AddRange(scheduleItem.ScheduledJobs.Where(s => s.IsChecked).Select(s => s.ScheduledItem));
                    }

                    foreach (var scheduledItem in selectedScheduledItems)
                    {
                        // Only one-time schedules get a parent: a master parent takes precedence
                        // over a schedule parent, and recurring schedules have their parent
                        // cleared to 0 and an empty name.
                        if (jobVM.SelectedInterval == ScheduleInterval.Once)
                        {
                            if (jobVM.ScheduleMasterParent != null)
                            {
                                scheduledItem.ParentId = jobVM.ScheduleMasterParent.Id;
                                scheduledItem.ParentName = jobVM.ScheduleMasterParent.Title;
                            }
                            else if (jobVM.ScheduleParent != null)
                            {
                                scheduledItem.ParentId = jobVM.ScheduleParent.Id;
                                scheduledItem.ParentName = jobVM.ScheduleParent.Title;
                            }
                        }
                        else
                        {
                            scheduledItem.ParentId = 0;
                            scheduledItem.ParentName = string.Empty;
                        }

                        // Saving reactivates an inactive item; a recurring item whose end date has
                        // passed is set inactive again just below.
                        if (scheduledItem.MigrationStatus == ScheduledMigrationStatus.Inactive)
                            scheduledItem.MigrationStatus = ScheduledMigrationStatus.Active;

                        scheduledItem.ScheduledDate = jobVM.ScheduledDate;
                        scheduledItem.ScheduleInterval = jobVM.SelectedInterval;
                        scheduledItem.ScheduleConfig = jobVM.ScheduleConfig;
                        scheduledItem.StartsFrom = jobVM.StartFrom;
                        scheduledItem.EndsOn = jobVM.EndsOn;
                        scheduledItem.ModifiedOn = DateTime.Now;
                        scheduledItem.IsRunByMasterJob = false;

                        // DateTime.MinValue marks an unset end date and never deactivates; for
                        // example, a daily schedule ending yesterday is saved as Inactive.
                        if (scheduledItem.EndsOn != DateTime.MinValue && scheduledItem.ScheduleInterval != ScheduleInterval.Once && scheduledItem.EndsOn < DateTime.Now)
                            scheduledItem.MigrationStatus = ScheduledMigrationStatus.Inactive;
                    }
                    // In the multi-item branch names are left unchanged and all checked items are
                    // written in one call.
                    await _migrationHistoryManager.UpdateScheduleItemsAsync(selectedScheduledItems);
                }
                else
                {
                    if (jobVM.SelectedInterval == ScheduleInterval.Once)
                    {
                        if (jobVM.ScheduleMasterParent != null)
                        {
                            SelectedScheduledItem.ParentId = jobVM.ScheduleMasterParent.Id;
                            SelectedScheduledItem.ParentName = jobVM.ScheduleMasterParent.Title;
                        }
                        else if (jobVM.ScheduleParent != null)
                        {
                            SelectedScheduledItem.ParentId = jobVM.ScheduleParent.Id;
                            SelectedScheduledItem.ParentName = jobVM.ScheduleParent.Title;
                        }
                    }
                    else
                    {
                        SelectedScheduledItem.ParentId = 0;
                        SelectedScheduledItem.ParentName = string.Empty;
                    }

                    if (SelectedScheduledItem.MigrationStatus == ScheduledMigrationStatus.Inactive)
                        SelectedScheduledItem.MigrationStatus = ScheduledMigrationStatus.Active;

                    // Only a single-item edit can rename, and this branch does not re-check a past
                    // end date.
                    SelectedScheduledItem.Name = jobVM.ScheduleName;
                    SelectedScheduledItem.ScheduledDate = jobVM.ScheduledDate;
                    SelectedScheduledItem.ScheduleInterval = jobVM.SelectedInterval;
                    SelectedScheduledItem.ScheduleConfig = jobVM.ScheduleConfig;
                    SelectedScheduledItem.StartsFrom = jobVM.StartFrom;
                    SelectedScheduledItem.EndsOn = jobVM.EndsOn;
                    SelectedScheduledItem.IsRunByMasterJob = false;
                    SelectedScheduledItem.ModifiedOn = DateTime.Now;
                    await _migrationHistoryManager.UpdateScheduledItemAsync(SelectedScheduledItem);
                }
                _eventAggregator.PublishOnUIThread(new UpdateTeamsJobsMessage());
                // The reload happens before the cookie check so the check runs against the rebuilt
                // groups.
                await GetScheduledItemsAsync();
                if (IsEditingMultipleSchedules)
                {
                    // For a multi-item edit the decision is taken from the first group's first
                    // item, and the first checked item is the one actually checked.
                    if (Scheduled[0].ScheduledJobs[0].IsBrowserAuth)
                    {
                        var value = await IsBrowserAuthConnectionCookieExpiredAsync(selectedScheduledItems[0]);
                        if (value.Item1)
                        {
                            SetCookieExpiredForSchedudleJobs(value);
                        }
                    }
                }
                else
                {
                    // For a single edit the group is the one whose first item is the edited item;
                    // if the edited item is not first in its group no check runs.
                    var scheduledItem = Scheduled.FirstOrDefault(s => s.ScheduledJobs.Count > 0 && s.ScheduledJobs[0].ScheduledItem.Id == SelectedScheduledItem.Id);
                    if (scheduledItem != null && scheduledItem.ScheduledJobs[0].IsBrowserAuth)
                    {
                        var value = await IsBrowserAuthConnectionCookieExpiredAsync(scheduledItem.ScheduledJobs[0].ScheduledItem);
                        if (value.Item1)
                        {
                            SetCookieExpiredForSchedudleJobs(value);
                        }
                    }
                }
                UpdateMasterJobStatus();
                SetOverlayVisibility(Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
            finally
            {
                // Runs on success and on failure, so a failed save does not leave the next edit in
                // multi-item mode.
                IsEditingMultipleSchedules = false;
                IsAnyItemSelected = Scheduled.Any(s => s.ScheduledJobs.Any(p => p.IsChecked));
            }
        }
        /// <summary>
        /// For each group containing at least one active item, the result is written onto that
        /// group's first item view model.
        /// </summary>
        public void SetCookieExpiredForSchedudleJobs(Tuple<bool, ConnectionPosition> tuple)
        {
            foreach (var scheduledItems in Scheduled)
            {
                foreach (var scheduledItem in scheduledItems.ScheduledJobs)
                {
                    if (scheduledItem.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active)
                    {
                        scheduledItems.ScheduledJobs[0].IsCookiesExpired = tuple.Item1;
                        scheduledItems.ScheduledJobs[0].ConnectionPosition = tuple.Item2;
                    }
                }
            }
        }
        /// <summary>
        /// Asks for the settings dialog of one item; the menu is closed first, even when an expired
        /// license stops the request.
        /// </summary>
        public void EditScheduleSettings(ScheduledItemViewModel item)
        {
            item.IsMenuButtonChecked = false;
            if (MigratorClientContext.Current.IsLicenseExpired)
                return;

            _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
            {
                ScheduledItemOperation = ScheduledItemOperation.EditSettings,
                ScheduleMasterItem = ScheduleMasterItem,
                SelectedScheduleItemIds = new List<int>() { item.ScheduledItem.Id }
            });
        }
        /// <summary>
        /// Sends the settings request for the whole plan; the message carries no item ids.
        /// </summary>
        public void EditSchedulesSettings(List<ScheduledItem> scheduledItems = null)
        {
            if (MigratorClientContext.Current.IsLicenseExpired)
                return;

            _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
            {
                ScheduledItemOperation = ScheduledItemOperation.EditSettings,
                ScheduleMasterItem = ScheduleMasterItem,
            });
        }

        /// <summary>
        /// Collects every checked item, refuses when any of them has a running run, and leaves the
        /// list in SelectedItems for StartDeletingScheduleItems.
        /// </summary>
        public void DeleteScheduledItems()
        {
            try
            {
                if (MigratorClientContext.Current.IsLicenseExpired)
                    return;
                List<ScheduledItem> selectedScheduleItems = new List<ScheduledItem>();
                foreach (var scheduleItem in Scheduled)
                {
                    selectedScheduleItems.AddRange(scheduleItem.ScheduledJobs.Where(s => s.IsChecked).Select(s => s.ScheduledItem));
                }

                // The whole deletion is refused if even one selected item is running.
                if (Scheduled.Any(s => s.InProgressJobs.Any(p => selectedScheduleItems.Any(item => item.Id == p.ScheduledItemId))))
                    return;
                SelectedItems = selectedScheduleItems;
                _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
                {
                    ScheduledItemOperation = ScheduledItemOperation.DeleteJob,
                    ScheduleMasterItem = ScheduleMasterItem
                });
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }
        /// <summary>
        /// Copies the refreshed source and destination connections from one item's config into
        /// every other item on this screen and clears all cookie-expired marks; only the in-memory
        /// MigrationConfig strings change here.
        /// </summary>
        public void UpdateCookies(ScheduledItemViewModel scheduledItemViewModel)
        {
            try
            {
                // Nothing happens unless the updated item belongs to one of the current groups.
                var jobVM = Scheduled.FirstOrDefault(s => s.ScheduledJobs.Any(job => job.ScheduledItem.Id == scheduledItemViewModel.ScheduledItem.Id));
                if (jobVM != null)
                {
                    var updatedCookiesConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(scheduledItemViewModel.ScheduledItem.MigrationConfig);
                    foreach (var scheduledItem in Scheduled)
                    {
                        foreach (var item in scheduledItem.ScheduledJobs)
                        {
                            item.IsCookiesExpired = false;
                            if (item.ScheduledItem.Id == scheduledItemViewModel.ScheduledItem.Id)
                            {
                                item.ScheduledItem.MigrationConfig = scheduledItemViewModel.ScheduledItem.MigrationConfig;
                            }
                            else
                            {
                                // Each other item keeps its own settings and only swaps its two
                                // connection objects before being serialized again.
                                var migrationConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(item.ScheduledItem.MigrationConfig);
                                migrationConfig.SourceConnection = updatedCookiesConfig.SourceConnection;
                                migrationConfig.DestinationConnection = updatedCookiesConfig.DestinationConnection;
                                item.ScheduledItem.MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(migrationConfig);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Items waiting for deletion, filled by DeleteScheduledItems or DeleteScheduledItem and
        /// consumed by StartDeletingScheduleItems.
        /// </summary>
        public List<ScheduledItem> SelectedItems { get; set; }

        /// <summary>
        /// Deletes SelectedItems one by one; an exception stops the loop, and items deleted before
        /// it stay deleted.
        /// </summary>
        public async Task StartDeletingScheduleItems()
        {
            if (SelectedItems != null)
            {
                try
                {
                    foreach (var deleteItem in SelectedItems)
                    {
                        var deletedCount = await _migrationHistoryManager.DeleteScheduledItemAsync(deleteItem);
                        // Only a positive count from the store removes the item from the cache and
                        // from the plan's id list.
                        if (deletedCount > 0)
                        {
                            _scheduledMigrations.Remove(_scheduledMigrations.FirstOrDefault(s => s.Id == deleteItem.Id));
                            ScheduleMasterItem.ScheduledItemsIds.Remove(deleteItem.Id);
                        }
                    }

                    // When the plan has no items left, the master item itself is deleted;
                    // otherwise the shortened id list is assigned as a new list and saved.
                    if (ScheduleMasterItem.ScheduledItemsIds != null && ScheduleMasterItem.ScheduledItemsIds.Count == 0)
                        await _migrationHistoryManager.DeleteScheduledMasterItemAsync(ScheduleMasterItem);
                    else
                    {
                        ScheduleMasterItem.ScheduledItemsIds = new List<int>(ScheduleMasterItem.ScheduledItemsIds);
                        await _migrationHistoryManager.UpdateScheduledMasterItemAsync(ScheduleMasterItem);
                    }
                    // Other screens are notified before this one reloads its groups.
                    _eventAggregator.PublishOnUIThread(new UpdateTeamsJobsMessage());
                    await GetScheduledItemsAsync();

                }

                catch (Exception ex)
                {
                    MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                }


            }
        }

        /// <summary>
        /// Single-item delete from the menu: it is refused for a running item, and otherwise the
        /// one item is stored in SelectedItems and a delete confirmation is requested.
        /// </summary>
        public void DeleteScheduledItem(ScheduledItemViewModel item)
        {
            try
            {
                item.IsMenuButtonChecked = false;
                var deleteItem = item.ScheduledItem;
                if (MigratorClientContext.Current.IsLicenseExpired)
                    return;

                if (Scheduled.Any(s => s.InProgressJobs.Any(p => p.ScheduledItemId == deleteItem.Id)))
                    return;
                SelectedItems = new List<ScheduledItem>() { deleteItem };
                _eventAggregator.PublishOnUIThread(new OpenScheduleItemOperationMessage()
                {
                    ScheduledItemOperation = ScheduledItemOperation.DeleteJob,
                    ScheduleMasterItem = ScheduleMasterItem
                });
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }


        /// <summary>
        /// Toggles the group's expanded state shown by the view.
        /// </summary>
        public void ExpandJobs(ScheduledJobInfoViewModel job)
        {
            job.IsExpanded = !job.IsExpanded;
        }

        /// <summary>
        /// Loads the full scheduled item by the run's ScheduledItemId and asks for a session view,
        /// tagged with this plan's id; a null selection does nothing.
        /// </summary>
        public async Task OpenSession(ScheduledHistoryView selectedItem)
        {
            if (selectedItem != null)
            {
                var scheduledItem = await _migrationHistoryManager.GetScheduledItemAsync(selectedItem.ScheduledItemId);
                _eventAggregator.PublishOnCurrentThread(new OpenScheduledSession(scheduledItem, selectedItem.ToHistory()) { ScheduledMasterJobId = ScheduleMasterItem.Id });
            }
        }

        /// <summary>
        /// async void, so exceptions are not returned to the caller; a migration view opens only
        /// when the item has a run still in progress, and the first such run is used.
        /// </summary>
        public async void OpenMigrationItem(ScheduledHistoryView selectedItem)
        {
            if (selectedItem != null)
            {
                var scheduledItem = await _migrationHistoryManager.GetScheduledItemAsync(selectedItem.ScheduledItemId);
                var scheduledHistoryView = await _migrationHistoryManager.GetScheduledHistoriesAsync(selectedItem.ScheduledItemId);
                var runningJob = scheduledHistoryView.FirstOrDefault(s => s.ScheduledMigrationStatus == ScheduledMigrationStatus.InProgress);
                if (runningJob != null)
                    _eventAggregator.PublishOnCurrentThread(new OpenMigrationScheduleMessage()
                    {
                        ScheduledItem = scheduledItem,
                        ScheduledHistoryViewId = runningJob.Id,
                        ScheduledMasterJobId = ScheduleMasterItem.Id
                    });
            }
        }

        /// <summary>
        /// Publishes on the current thread, so handlers run before this method returns.
        /// </summary>
        public void OpenScheduledHistory(ScheduledItemViewModel scheduledItem)
        {
            _eventAggregator.PublishOnCurrentThread(new OpenScheduledHistoryMessage(scheduledItem.ScheduledItem) { ScheduledMasterJobId = ScheduleMasterItem.Id });
        }
        /// <summary>
        /// The three More actions publish on a background thread, each asking for a jobs list
        /// filtered by one status.
        /// </summary>
        public void MoreExpired()
        {
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Expired));
        }
        public void MoreScheduled()
        {
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Active));
        }
        public void MoreCompleted()
        {
            _eventAggregator.PublishOnBackgroundThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Completed));
        }

        /// <summary>
        /// Opens completed history limited to this plan's item ids, with a tab name built from the
        /// plan id.
        /// </summary>
        public void ViewMoreJobs()
        {
            _eventAggregator.PublishOnCurrentThread(new OpenScheduledJobsMessage(ScheduledMigrationStatus.Completed)
            {
                TabName = $"Completed History of Job :{ScheduleMasterItem.Id}",
                ScheduledItemIds = ScheduleMasterItem.ScheduledItemsIds
            });

        }

        /// <summary>
        /// Rebuilds every group's ScheduledJobs from rawScheduledJobs: All shows every item,
        /// Current only Active and Expired only Inactive; other values leave the lists as they are.
        /// </summary>
        public void ScheduleActionChanged()
        {
            if (Scheduled != null)
            {
                switch (SelectedAction)
                {
                    case ScheduledType.All:
                        foreach (var item in Scheduled)
                        {
                            item.ScheduledJobs = new BindableCollection<ScheduledItemViewModel>(item.rawScheduledJobs);
                        }
                        break;
                    case ScheduledType.Current:
                        foreach (var item in Scheduled)
                        {
                            item.ScheduledJobs = new BindableCollection<ScheduledItemViewModel>(item.rawScheduledJobs.Where(s => s.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active));
                        }
                        break;
                    case ScheduledType.Expired:
                        foreach (var item in Scheduled)
                        {
                            item.ScheduledJobs = new BindableCollection<ScheduledItemViewModel>(item.rawScheduledJobs.Where(s => s.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Inactive));
                        }
                        break;
                }
            }
        }
        #region Message Handlers

        /// <summary>
        /// Acts only on dialog-close messages addressed to this instance; JobsVisibility is always
        /// made visible again at the end.
        /// </summary>
        public void Handle(CloseAddDialogMessage message)
        {
            if (message != null && message.ViewModelId == this._viewModelId)
            {

                if (message.DialogType == typeof(TeamsToTeamsSettingsViewModel))
                {
                    // IsClose false means the dialog was saved; only then, and only when it
                    // covered more than one item, are the plan-wide template and, for
                    // Teams-to-Teams, people info copied onto the master item and stored.
                    if (!message.IsClose)
                    {
                        if (TeamsToTeamsSettingsViewModel.ScheduledItems.Count > 1)
                        {
                            ScheduleMasterItem.TemplateInfo = Newtonsoft.Json.JsonConvert.SerializeObject(TeamsToTeamsSettingsViewModel.MigrationConfig.Template);
                            ScheduleMasterItem.PeopleInfo = TeamsToTeamsSettingsViewModel.MigrationConfig.PeopleOrGroupInfo;
                            _migrationHistoryManager.UpdateScheduledMasterItemAsync(ScheduleMasterItem);
                        }
                    }
                    // The settings panel is hidden whether the dialog was saved or closed.
                    TeamsToTeamsViewVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(SPToTeamsSettingsViewModel))
                {
                    if (!message.IsClose)
                    {
                        if (SPToTeamsSettingsViewModel.ScheduledItems.Count > 1)
                        {
                            ScheduleMasterItem.TemplateInfo = Newtonsoft.Json.JsonConvert.SerializeObject(SPToTeamsSettingsViewModel.MigrationConfig.Template);
                            _migrationHistoryManager.UpdateScheduledMasterItemAsync(ScheduleMasterItem);
                        }
                    }
                    SPToTeamsSettingsViewVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(Settings.SlackToTeamsSettingsViewModel) || message.DialogType == typeof(Settings.SlackContentToTeamsSettingsViewModel)
                         || message.DialogType == typeof(Settings.SlackConversationSettingsViewModel))
                {
                    // The Slack settings screens save their own items; closing one takes it off the plan screen.
                    SlackToTeamsSettingsViewModel = null;
                    SlackContentToTeamsSettingsViewModel = null;
                    SlackConversationSettingsViewModel = null;
                }
                else if (message.DialogType == typeof(Settings.TeamsToTeamsContentSettingsViewModel))
                    TeamsToTeamsContentSettingsViewModel = null;
                // The file system plans' settings screens save their own items too.
                else if (message.DialogType == typeof(Settings.FSToTeamsSettingsViewModel))
                    FSToTeamsSettingsViewModel = null;
                else if (message.DialogType == typeof(Settings.FSContentToTeamsSettingsViewModel))
                    FSContentToTeamsSettingsViewModel = null;

                JobsVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reacts only when the started run belongs to an active item shown on this screen; the run
        /// is added to the group with exactly the same name.
        /// </summary>
        public void Handle(UpdateInProgressScheduleItemMessage message)
        {
            if (message != null && Scheduled != null && Scheduled.Any(s => s.ScheduledJobs.Any(j => j.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active && j.ScheduledItem.Id == message.ScheduledHistoryView.ScheduledItemId)))
            {
                var job = Scheduled.FirstOrDefault(s => s.JobName == message.ScheduledItem.Name);
                job?.InProgressJobs.Add(message.ScheduledHistoryView);
                // A one-time item will not run again, so it leaves the cache and its group; a
                // group left with no items, runs or completed runs is removed.
                if (message.ScheduledItem.ScheduleInterval == ScheduleInterval.Once)
                {
                    var item = _scheduledMigrations.FirstOrDefault(s => s.Id == message.ScheduledItem.Id);
                    if (item != null)
                    {
                        _scheduledMigrations.Remove(item);
                        var selectedJob = Scheduled.FirstOrDefault(s => s.JobName == message.ScheduledItem.Name);

                        var selectedScheduledItem = selectedJob?.ScheduledJobs.FirstOrDefault(s => s.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active && s.ScheduledItem.Id == message.ScheduledItem.Id);
                        if (selectedScheduledItem != null)
                        {
                            selectedJob.ScheduledJobs.Remove(selectedScheduledItem);
                            if (selectedJob.ScheduledJobs.Count == 0 && selectedJob.InProgressJobs.Count == 0 && selectedJob.CompletedJobs.Count == 0)
                                Scheduled.Remove(selectedJob);
                        }
                    }
                }

                // The run's start time is passed on as the plan's last run date.
                UpdateMasterJobStatus(message.ScheduledHistoryView.StartedOn);
                RefreshFlags();
            }
        }
        /// <summary>
        /// A run of one of this plan's items has finished: the groups are read again (the run moves
        /// from running to completed) and the plan's totals are sent to the master job list.
        /// </summary>
        public async void Handle(ScheduledMigrationCompletedMessage message)
        {
            // Ignores completions of items that are not in this plan or when nothing has been
            // loaded yet.
            if (message?.ScheduledItem == null || Scheduled == null || ScheduleMasterItem?.ScheduledItemsIds == null || !ScheduleMasterItem.ScheduledItemsIds.Contains(message.ScheduledItem.Id))
                return;
            await GetScheduledItemsAsync();
            UpdateMasterJobStatus();
        }

        /// <summary>
        /// Publishes this plan's totals; for example a group with three active items, one of them a
        /// one-time schedule dated yesterday, adds 1 overdue, 2 scheduled and its running count.
        /// </summary>
        public void UpdateMasterJobStatus(DateTime? lastRunDate = null, List<int> queueIds = null)
        {
            var message = new UpdateMasterJobMessage()
            {
                MasterJobId = ScheduleMasterItem.Id
            };
            foreach (var item in Scheduled)
            {
                // Overdue means active, one-time and dated before now; when queueIds holds ids, a
                // group counts overdue items only if its first item's id is in the list.
                var overDueJobsCount = item.ScheduledJobs.Count(s => s.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active &&
                s.ScheduledItem.ScheduleInterval == ScheduleInterval.Once && s.ScheduledItem.ScheduledDate.CompareTo(DateTime.Now) < 0
                && (queueIds == null || queueIds.Count == 0 || queueIds.Any(id => id == item.ScheduledJobs[0].ScheduledItem.Id)));
                message.OverDueJobsCount += overDueJobsCount;
                // Scheduled counts exclude the overdue ones, so an item is never counted twice.
                message.ScheduledJobsCount += item.ScheduledJobs.Count(s => s.ScheduledItem.MigrationStatus == ScheduledMigrationStatus.Active) - overDueJobsCount;
                message.RunningJobsCount += item.InProgressJobs.Count;
            }
            message.LastRunDate = lastRunDate;
            _eventAggregator.PublishOnUIThread(message);
        }
        #endregion
    }
}

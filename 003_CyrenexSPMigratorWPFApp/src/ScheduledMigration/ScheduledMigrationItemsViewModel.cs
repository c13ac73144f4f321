using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Linq;
using System.Timers;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Tab host of the scheduling section. The home tab (ScheduledHomeViewModel) comes first; the
    /// lists, histories and runs its messages ask for become further tabs. The program makes one
    /// host at its start (AppBootstrapper.Scheduling.cs), so its timer asks the home tab every
    /// minute which jobs are due whether or not the section is shown.
    /// </summary>
    public partial class ScheduledMigrationItemsViewModel : BaseItemsViewModel,
        IHandle<OpenScheduledJobsMessage>,
        IHandle<OpenScheduledHistoryMessage>
    {
        /// <summary>How often the due jobs are looked for: the schedules are kept to the minute.</summary>
        public const double SchedulerInterval = 60 * 1000;

        private Timer _scheduler;

        public ScheduledMigrationItemsViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager,
            ScheduledHomeViewModel homeViewModel)
            : base(eventAggregator, dialogManager)
        {
            DisplayName = "Home";
            Home = homeViewModel;
            // Added without ActivateItem, like the other sections' home tabs; the conductor shows it
            // when the section is opened.
            Items.Add(Home);
            JoinJobRunner();
        }

        /// <summary>The home tab: it holds the scheduled jobs and decides which are due.</summary>
        public ScheduledHomeViewModel Home { get; }

        /// <summary>Whether the minute timer runs (it runs once the job runner is joined).</summary>
        public bool IsSchedulerRunning => _scheduler != null && _scheduler.Enabled;

        /// <summary>
        /// The run tabs (ScheduledMigrationItemsViewModel.Jobs.cs) start the scheduler once they are
        /// in the build: a due job is marked running only where something runs it.
        /// </summary>
        partial void JoinJobRunner();

        /// <summary>Starts the minute timer; a second call leaves the running timer as it is.</summary>
        public void StartScheduler()
        {
            if (_scheduler != null)
                return;
            _scheduler = new Timer(SchedulerInterval) { AutoReset = true };
            _scheduler.Elapsed += Scheduler_Elapsed;
            _scheduler.Start();
        }

        public void StopScheduler()
        {
            if (_scheduler == null)
                return;
            _scheduler.Stop();
            _scheduler.Elapsed -= Scheduler_Elapsed;
            _scheduler.Dispose();
            _scheduler = null;
        }

        /// <summary>
        /// The home tab's tick updates its bound lists and publishes on the UI thread, so it runs
        /// there.
        /// </summary>
        private void Scheduler_Elapsed(object sender, ElapsedEventArgs e)
        {
            Execute.OnUIThread(() => Home.Scheduler_Elapsed());
        }

        /// <summary>
        /// "More" on the home tab's lists. Completed runs open the completed jobs tab (limited to
        /// the ids a master job gives); scheduled and expired jobs open the jobs list. A tab already
        /// open for the same list is brought forward.
        /// </summary>
        public void Handle(OpenScheduledJobsMessage message)
        {
            if (message == null)
                return;

            // Published on a background thread: tabs are made and shown on the UI thread.
            Execute.OnUIThread(async () =>
            {
                if (message.Status == ScheduledMigrationStatus.Completed)
                {
                    var tabName = string.IsNullOrEmpty(message.TabName) ? "Completed Jobs" : message.TabName;
                    var open = Items.OfType<CompletedJobsViewModel>().FirstOrDefault(t => t.DisplayName == tabName);
                    if (open != null)
                    {
                        ActivateItem(open);
                        return;
                    }
                    var completed = this.GetInstance<CompletedJobsViewModel>();
                    completed.DisplayName = tabName;
                    if (message.ScheduledItemIds != null)
                        completed.ScheduledItemIds = message.ScheduledItemIds;
                    ActivateItem(completed);
                    await completed.GetCompletedHistoryAsync();
                }
                else
                {
                    var openJobs = Items.OfType<ScheduledJobsViewModel>().FirstOrDefault(t => t.Status == message.Status);
                    if (openJobs != null)
                    {
                        ActivateItem(openJobs);
                        return;
                    }
                    var jobs = this.GetInstance<ScheduledJobsViewModel>();
                    jobs.Status = message.Status;
                    ActivateItem(jobs);
                    await jobs.GetScheduledItemsAsync();
                }
            });
        }

        /// <summary>Opens (or brings forward) the tab listing the runs of one job.</summary>
        public void Handle(OpenScheduledHistoryMessage message)
        {
            if (message?.ScheduledItem == null)
                return;

            Execute.OnUIThread(async () =>
            {
                var open = Items.OfType<ScheduleHistoryViewModel>().FirstOrDefault(t => t.ScheduledItem?.Id == message.ScheduledItem.Id);
                if (open != null)
                {
                    ActivateItem(open);
                    return;
                }
                var history = this.GetInstance<ScheduleHistoryViewModel>();
                history.ScheduledItem = message.ScheduledItem;
                history.MasterJobId = message.ScheduledMasterJobId;
                ActivateItem(history);
                await history.GetScheduledHistoryAsync();
            });
        }
    }
}

/*
 * Lists governance data-collection jobs that are not marked deleted, read through a store the
 * factory creates, and lets the user delete the chosen ones. The list is shown either as every
 * stored job, or as one schedule's jobs: InitializeJobs seeds that set, and later reloads keep
 * only jobs whose ids are already in Jobs. A RefreshGovernanceJobsScreenMessage or RefreshJobs
 * reloads from the store. Deleting marks each job deleted, saves it, and then publishes
 * UpdateGovernanceScheduledJobsMessage so other screens catch up.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    /// <summary>
    /// The governance data-collection jobs (the governance settings' job list, or the jobs a
    /// schedule groups when shown from the schedule view): status, last and next run, and the
    /// removal of the chosen jobs. It reloads from the local store when the scheduler reports runs.
    /// </summary>
    public class JobsViewModel : BaseScreen, IHandle<RefreshGovernanceJobsScreenMessage>
    {
        private readonly IGovernanceBaseFactory _governanceBaseFactory;
        private readonly IMetroDialogManager _dialogManager;
        private BindableCollection<GovernanceJobView> _jobs = new BindableCollection<GovernanceJobView>();

        public JobsViewModel(IEventAggregator eventAggregator, IGovernanceBaseFactory governanceBaseFactory, IMetroDialogManager dialogManager)
            : base(eventAggregator)
        {
            _governanceBaseFactory = governanceBaseFactory;
            _dialogManager = dialogManager;
            DisplayName = "Data Collection Jobs";
            // Subscribing here means refresh messages arrive even before the screen is activated;
            // the subscription ends only when the screen closes.
            EventAggregator.Subscribe(this);
        }

        /// <summary>Shows the jobs it was given (one schedule's) rather than every stored job.</summary>
        public bool IsFromScheduleView { get; set; }

        public BindableCollection<GovernanceJobView> Jobs
        {
            get => _jobs;
            set { _jobs = value; NotifyOfPropertyChange(() => Jobs); }
        }

        public void InitializeJobs(List<ScheduleJobView> jobs)
        {
            // A null list yields an empty grid. The whole collection is replaced, so row
            // selections made before a reload are lost.
            Jobs = new BindableCollection<GovernanceJobView>((jobs ?? new List<ScheduleJobView>())
                .Where(j => !j.IsSoftDelete)
                .Select(j => new GovernanceJobView(j)));
        }

        /// <summary>Every job of the local store that is not deleted.</summary>
        public async Task LoadJobsAsync()
        {
            try
            {
                IsBusy = true;
                using (var store = _governanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    // The store is given the governance configuration before it is queried or
                    // written.
                    store.CyrenexBaseConfig = _governanceBaseFactory.GovernanceConfigPackage;
                    var jobs = new List<ScheduleJobView>();
                    // Jobs are gathered by asking the store once for each ScheduledJobStatus value
                    // and concatenating the results.
                    foreach (ScheduledJobStatus status in Enum.GetValues(typeof(ScheduledJobStatus)))
                        jobs.AddRange(await store.GetScheduleJobsAsync(status));
                    // In schedule view the reload keeps only ids already in Jobs. For example, if
                    // Jobs holds two jobs, only those two are taken from the store; if Jobs is
                    // empty, the reloaded list is empty too.
                    var ids = IsFromScheduleView ? Jobs.Select(j => j.ScheduledJobView.Id).ToList() : null;
                    InitializeJobs(ids == null ? jobs : jobs.Where(j => ids.Contains(j.Id)).ToList());
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and Jobs keeps its previous contents.
                _governanceBaseFactory.GovernanceConfigPackage?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// LoadJobsAsync catches its own exceptions, so this async void handler does not raise
        /// them.
        /// </summary>
        public async void RefreshJobs()
        {
            await LoadJobsAsync();
        }

        /// <summary>Marks the chosen jobs deleted: the scheduler no longer runs them and their sites stop counting as covered.</summary>
        public async void DeleteJobs()
        {
            // The selection is copied with ToList because the loop below removes rows from Jobs,
            // which must not change while it is being enumerated.
            var chosen = Jobs.Where(j => j.IsSelected).ToList();
            if (chosen.Count == 0) return;
            try
            {
                IsBusy = true;
                using (var store = _governanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    store.CyrenexBaseConfig = _governanceBaseFactory.GovernanceConfigPackage;
                    foreach (var job in chosen)
                    {
                        job.ScheduledJobView.IsSoftDelete = true;
                        await store.SaveOrUpdateDataCollectionJobAsync(job.ScheduledJobView.GetDataCollectionJob(), true);
                        // A row leaves the grid only after its save returns. If a save throws
                        // partway through, the jobs before it stay saved and removed, and the rest
                        // stay listed.
                        Jobs.Remove(job);
                    }
                }
                // This is published once, after all chosen jobs are saved, and not when nothing
                // was chosen.
                EventAggregator.PublishOnUIThread(new UpdateGovernanceScheduledJobsMessage());
            }
            catch (Exception ex)
            {
                _governanceBaseFactory.GovernanceConfigPackage?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void Handle(RefreshGovernanceJobsScreenMessage message)
        {
            await LoadJobsAsync();
        }

        protected override void OnDeactivate(bool close)
        {
            // Deactivating without closing keeps the subscription, so a hidden screen still
            // reloads.
            if (close)
                EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }
    }
}

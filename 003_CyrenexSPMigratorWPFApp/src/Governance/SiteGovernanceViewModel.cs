using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// The governance tab of one connection (ItemsViewModel opens it on StartGovernanceMessage):
    /// the site collection the connection reaches, the data-collection job that reads it into the
    /// local store, and the dashboard (DashboardViewModel) over what that job collected. The tab is a
    /// governance run of its own: its configuration and the factory of its services live in a
    /// child scope that closes with the tab.
    /// </summary>
    public class SiteGovernanceViewModel : BaseScreen
    {
        private readonly ILifetimeScope _scope;
        private Connection _connection;
        private string _jobStatus = "No data collected yet";
        private DateTime? _lastCollected;
        private DashboardViewModel _dashboard;

        public SiteGovernanceViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IMetroDialogManager dialogManager) : base(eventAggregator)
        {
            _scope = scope;
            DialogManager = dialogManager;
            ViewModelId = Guid.NewGuid();
        }

        public Guid ViewModelId { get; }

        public IMetroDialogManager DialogManager { get; }

        public GovernanceConfigPackage GovernanceConfig { get; private set; }

        public IGovernanceBaseFactory GovernanceBaseFactory { get; private set; }

        /// <summary>The site collection the tab reports on, as the reports filter by it.</summary>
        public List<SMResource> Resources { get; private set; } = new List<SMResource>();

        public Connection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                DisplayName = string.IsNullOrEmpty(value?.SiteName) ? value?.SiteUrl : value.SiteName;
                NotifyOfPropertyChange(() => Connection);
            }
        }

        public string JobStatus { get => _jobStatus; set { _jobStatus = value; NotifyOfPropertyChange(() => JobStatus); } }
        public DateTime? LastCollected { get => _lastCollected; set { _lastCollected = value; NotifyOfPropertyChange(() => LastCollected); } }
        /// <summary>The dashboard of the site collection: count cards, widgets and their detail grids.</summary>
        public DashboardViewModel Dashboard { get => _dashboard; private set { _dashboard = value; NotifyOfPropertyChange(() => Dashboard); } }

        protected override async void OnInitialize()
        {
            base.OnInitialize();
            GovernanceConfig = new GovernanceConfigPackage { Id = ViewModelId, Logger = new SKLogger(ViewModelId) };
            GovernanceConfig.cts = new CancellationTokenSource();
            GovernanceConfig.CancellationToken = GovernanceConfig.cts.Token;
            GovernanceConfig.Scope = _scope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(GovernanceConfig);
                builder.RegisterInstance(GovernanceConfig).As<CyrenexBaseConfig>();
            });
            GovernanceBaseFactory = GovernanceConfig.Scope.Resolve<IGovernanceBaseFactory>();
            await LoadAsync();
        }

        /// <summary>Reads the site collection, its job and the totals of what was collected.</summary>
        public async Task LoadAsync()
        {
            try
            {
                IsBusy = true;
                using (var spDataProvider = GovernanceBaseFactory.GetInstance<ISPDataProvider>())
                {
                    var site = await spDataProvider.GetSite(Connection, 0);
                    Resources = new List<SMResource>
                    {
                        new SMResource { SiteId = Guid.Parse(site.ID), Title = site.Name, Url = site.Url, SiteUrl = site.Url, SPSiteObject = SharePointSiteObject.SiteCollection }
                    };
                }
                await LoadJobAndTotalsAsync();
                // The dashboard reports on the site collection (its widgets send their messages to
                // this tab's id). Its own configuration is a child of this tab's, whose token it
                // cancels when made, so this tab takes a fresh one for its collection runs.
                Dashboard = new DashboardViewModel(ViewModelId, GovernanceBaseFactory, EventAggregator, new List<SMResource>(), Resources, Connection, null, DialogManager);
                GovernanceConfig.cts = new CancellationTokenSource();
                GovernanceConfig.CancellationToken = GovernanceConfig.cts.Token;
                await Dashboard.InitializeAsync();
            }
            catch (Exception ex)
            {
                JobStatus = "The site collection could not be read: " + ex.Message;
                GovernanceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the site collection's data-collection job now (it is made, scheduled daily, when the
        /// site collection has none): the job reads the site collection into the local store, and
        /// the totals are then computed again from what it stored.
        /// </summary>
        public async void CollectNow()
        {
            if (Resources.Count == 0 || IsBusy) return;
            try
            {
                IsBusy = true;
                JobStatus = "Collecting...";
                var existing = await FindJobAsync();
                var job = existing ?? new ScheduleJobView
                {
                    Id = Guid.NewGuid(),
                    SiteColId = Resources[0].SiteId.ToString(),
                    SiteColUrl = Resources[0].Url,
                    ScheduleInterval = GovernanceScheduleInterval.daily_run,
                    ScheduledDate = DateTime.UtcNow,
                    StartsFrom = DateTime.UtcNow,
                    MachineId = Environment.MachineName,
                    UserName = Connection.Credentials?.UserName
                };
                // The scheduler reads a daily job's time from its interval configuration: the job
                // runs every day at the time of its first collection.
                if (string.IsNullOrEmpty(job.IntervalConfiguration))
                    job.IntervalConfiguration = new ScheduleConfiguration { SelectedInterval = GovernanceScheduleInterval.daily_run, StartFrom = DateTime.Now, Daily = new Daily { Time = DateTime.Now.TimeOfDay } }.GetIntervalConfiguration(0);
                job.Status = ScheduledJobStatus.Inprogress;
                job.LastRan = DateTime.UtcNow;
                using (var store = GovernanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    store.CyrenexBaseConfig = GovernanceConfig;
                    await store.SaveOrUpdateDataCollectionJobAsync(job.GetDataCollectionJob(), true);
                }
                // As when a job is created elsewhere, the dialog's "Governance Settings" link opens
                // the jobs tab.
                if (existing == null)
                    _ = DialogManager.ShowModalPopup(new InformationDialogViewModel(EventAggregator, Constant.Info, "Data Collection Job created successfully. Reports will be available after the completion of the Job. You can manage your Job(s) at",
                        Visibility.Visible, "Governance Settings", 1, new List<KeyValuePair<string, string>>()) { Module = MigrationModule.Governance }, this);
                await GovernanceBaseFactory.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { job });
                // The scheduler takes the job, scheduled again after its run, into its list.
                EventAggregator.PublishOnUIThread(new UpdateGovernanceScheduledJobsMessage());
                await LoadJobAndTotalsAsync();
                if (Dashboard != null) await Dashboard.InitializeAsync();
            }
            catch (Exception ex)
            {
                JobStatus = "The data collection failed: " + ex.Message;
                GovernanceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<ScheduleJobView> FindJobAsync()
        {
            using (var store = GovernanceBaseFactory.GetInstance<ISqliteManager>())
            {
                store.CyrenexBaseConfig = GovernanceConfig;
                var job = (await store.GetDataCollectionJobsAsync())
                    .FirstOrDefault(s => !s.IsSoftDelete && s.SiteColId == Resources[0].SiteId.ToString());
                if (job == null) return null;
                return new ScheduleJobView
                {
                    Id = job.Id, SiteColId = job.SiteColId, SiteColUrl = job.SiteColUrl, IsEntireTenantSync = job.IsEntireTenantSync,
                    IsCentralAdmin = job.IsCentralAdmin, Status = job.Status, ScheduleInterval = job.ScheduleInterval,
                    IntervalConfiguration = job.IntervalConfiguration, ScheduledDate = job.ScheduledDate, StartsFrom = job.StartsFrom,
                    EndsOn = job.EndsOn, LastRan = job.LastRan, MachineId = job.MachineId, UserId = job.UserId, UserName = job.UserName
                };
            }
        }

        private async Task LoadJobAndTotalsAsync()
        {
            var job = await FindJobAsync();
            LastCollected = job == null || job.LastRan == DateTime.MinValue ? (DateTime?)null : job.LastRan.ToLocalTime();
            JobStatus = job == null ? "No data collection job for this site collection" : job.Status.ToString();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close && GovernanceConfig != null)
            {
                if (Dashboard != null) EventAggregator.Unsubscribe(Dashboard);
                GovernanceConfig.cts?.Cancel();
                GovernanceConfig.Scope?.Dispose();
            }
        }
    }
}

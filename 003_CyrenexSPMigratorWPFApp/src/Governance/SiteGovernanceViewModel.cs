using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// The governance tab of one connection (ItemsViewModel opens it on StartGovernanceMessage):
    /// the site collection the connection reaches, the data-collection job that the scheduler runs
    /// to read it into the local store, and the dashboard (DashboardViewModel) over what that job collected. The tab is a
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
                // cancels when made, so this tab takes a fresh one for the services its factory gives.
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

        private async Task<DataCollectionJob> FindJobAsync()
        {
            using (var store = GovernanceBaseFactory.GetInstance<ISqliteManager>())
            {
                store.CyrenexBaseConfig = GovernanceConfig;
                return (await store.GetDataCollectionJobsAsync())
                    .FirstOrDefault(s => !s.IsSoftDelete && s.SiteColId == Resources[0].SiteId.ToString());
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

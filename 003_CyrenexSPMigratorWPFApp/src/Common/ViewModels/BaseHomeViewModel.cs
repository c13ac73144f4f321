using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Common.ViewModels
{
    /// <summary>
    /// Home tab of a section that starts from one connection (CAML query builder, governance): the
    /// connection picker the derived home builds, the services it reads, and the add-connection
    /// area its picker opens. A governance home (isGovernance) also gets a run configuration with
    /// its own container scope and the governance factory resolved there.
    /// </summary>
    public class BaseHomeViewModel : Screen, IHandle<AddConnectionMessage>, IHandle<CloseDialogMessage>
    {
        private ConnectionDropdownViewModel connectionExplorer;
        private Visibility addConnectionDialogVisibility = Visibility.Collapsed;
        private Dialogs.AddConnectionDialogViewModel addConnectionDialogViewModel;

        public BaseHomeViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager, IMetroDialogManager dialogManager, bool isGovernance = false)
        {
            ViewModelId = Guid.NewGuid();
            Scope = scope;
            EventAggregator = eventAggregator;
            ConnectionManager = connectionsManager;
            TemporaryConnectionManager = temporaryConnectionManager;
            DialogManager = dialogManager;
            DisplayName = "Home";
            if (isGovernance)
                InitializeGovernanceConfig();
            // The home answers the add-connection requests of its own picker (ViewModelId).
            EventAggregator.Subscribe(this);
        }

        /// <summary>Identifies this home in the messages every screen receives.</summary>
        public Guid ViewModelId { get; }

        protected ILifetimeScope Scope { get; }

        public IEventAggregator EventAggregator { get; }

        public IMetroDialogManager DialogManager { get; }

        protected IConnectionManager ConnectionManager { get; }

        protected ITemporaryConnectionManager TemporaryConnectionManager { get; }

        /// <summary>The governance run of this home; null unless built as a governance home.</summary>
        public GovernanceConfigPackage GovernanceConfig { get; private set; }

        /// <summary>The configuration the home's connection checks (expired sign-ins) log through: the governance run's.</summary>
        public CyrenexBaseConfig MigrationConfig => GovernanceConfig;

        /// <summary>Gives the governance services for GovernanceConfig; null unless built as a governance home.</summary>
        public IGovernanceBaseFactory GovernanceBaseFactory { get; private set; }

        /// <summary>The connection picker; the derived home builds it for its ConnectionLocator.</summary>
        public ConnectionDropdownViewModel ConnectionExplorer
        {
            get { return connectionExplorer; }
            set { connectionExplorer = value; NotifyOfPropertyChange(() => ConnectionExplorer); }
        }

        /// <summary>The add-connection area the home's view shows; made on the picker's first request.</summary>
        public Dialogs.AddConnectionDialogViewModel AddConnectionDialogViewModel
        {
            get { return addConnectionDialogViewModel; }
            set { addConnectionDialogViewModel = value; NotifyOfPropertyChange(() => AddConnectionDialogViewModel); }
        }

        public Visibility AddConnectionDialogVisibility
        {
            get { return addConnectionDialogVisibility; }
            set { addConnectionDialogVisibility = value; NotifyOfPropertyChange(() => AddConnectionDialogVisibility); }
        }

        /// <summary>
        /// The governance run's configuration, registered in a child scope both as itself and as
        /// CyrenexBaseConfig, so the factory resolved there (and every service it gives out) works
        /// with this home's run.
        /// </summary>
        private void InitializeGovernanceConfig()
        {
            GovernanceConfig = new GovernanceConfigPackage { Id = ViewModelId, Logger = new SKLogger(ViewModelId) };
            GovernanceConfig.cts = new System.Threading.CancellationTokenSource();
            GovernanceConfig.CancellationToken = GovernanceConfig.cts.Token;
            GovernanceConfig.Scope = Scope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(GovernanceConfig);
                builder.RegisterInstance(GovernanceConfig).As<CyrenexBaseConfig>();
            });
            GovernanceBaseFactory = GovernanceConfig.Scope.Resolve<IGovernanceBaseFactory>();
        }

        /// <summary>
        /// The picker of this home asked for a new connection: the add-connection area is shown.
        /// </summary>
        public virtual void Handle(AddConnectionMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            if (AddConnectionDialogViewModel == null || AddConnectionDialogViewModel.EventAggregator == null)
                AddConnectionDialogViewModel = new Dialogs.AddConnectionDialogViewModel(EventAggregator, ConnectionManager, TemporaryConnectionManager, ViewModelId, Scope.Resolve<Cyrenex.SPMigrator.Services.Factory.IMigrationBaseFactory>());
            AddConnectionDialogViewModel.Handle(message);
            AddConnectionDialogVisibility = Visibility.Visible;
        }

        /// <summary>
        /// A dialog of this home closed: the add-connection area is hidden.
        /// </summary>
        public virtual void Handle(CloseDialogMessage message)
        {
            if (message.ViewModelId == ViewModelId)
                AddConnectionDialogVisibility = Visibility.Collapsed;
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                EventAggregator.Unsubscribe(this);
                ConnectionExplorer?.Dispose();
                GovernanceConfig?.Scope?.Dispose();
            }
            base.OnDeactivate(close);
        }
    }
}

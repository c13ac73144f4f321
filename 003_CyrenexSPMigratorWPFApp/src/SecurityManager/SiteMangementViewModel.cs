using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// The Security Manager screen: a connection picker; for the picked SharePoint connection the
    /// site tree on the left and, for the site chosen in it, the manage-permissions pane; a list's
    /// permissions open in a pane of their own that CloseListPermissions shuts.
    /// </summary>
    public partial class SiteMangementViewModel : Screen, IHandle<SiteChangedMessage>, IHandle<ShowListPermsMessage>, IHandle<SiteObjectSelectedMessage>,
        IHandle<AddConnectionMessage>, IHandle<CloseDialogMessage>
    {
        private readonly ILifetimeScope _scope;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMetroDialogManager _dialogManager;
        private readonly IConnectionManager _connectionManager;
        private readonly ITemporaryConnectionManager _temporaryConnectionManager;
        private IMigrationBaseFactory _migrationBaseFactory;
        private Connection _connection;
        private SiteTreeViewModel siteTreeViewModel;
        private ManagePermissionsViewModel manageView;
        private Screen listPermissionsView;
        private bool isTreeCollapsed;
        private ConnectionDropdownViewModel connectionExplorer;
        private WPF.App.Dialogs.AddConnectionDialogViewModel addConnectionDialogViewModel;
        private bool isAddConnectionDialogVisible;
        // The lists ticked on the manage pane's lists tab (SiteObjectSelectedMessage).
        private List<Resource> _selectedLists = new List<Resource>();

        /// <summary>The screen works on the SharePoint connection its picker gives, in a run of its own.</summary>
        public SiteMangementViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IMetroDialogManager dialogManager,
            IConnectionManager connectionManager, ITemporaryConnectionManager temporaryConnectionManager)
        {
            _scope = scope;
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _connectionManager = connectionManager;
            _temporaryConnectionManager = temporaryConnectionManager;
            ViewModelId = Guid.NewGuid();
            DisplayName = "Security Manager";
            _eventAggregator.Subscribe(this);
            ConnectionExplorer = new ConnectionDropdownViewModel(connectionManager, ConnectionLocator.Destination, eventAggregator, ViewModelId, "Select connection");
            ConnectionExplorer.ConnectionSelected += ConnectionSelected;
        }

        /// <summary>
        /// The run the screen works in for a connection, as the CAML designer makes its own: a
        /// configuration with its logger and the connection as its destination, registered in a
        /// child scope (as itself and as CyrenexBaseConfig), and the factory resolved there, so every
        /// service it gives works on that run.
        /// </summary>
        public static IMigrationBaseFactory NewRun(ILifetimeScope scope, Connection connection)
        {
            var config = new MigrationConfigPackage { Id = Guid.NewGuid(), DestinationConnection = connection, MigrationModule = MigrationModule.SecurityManager };
            config.Logger = new SKLogger(config.Id);
            config.Scope = scope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(config);
                builder.RegisterInstance(config).As<CyrenexBaseConfig>();
            });
            return config.Scope.Resolve<IMigrationBaseFactory>();
        }

        /// <summary>
        /// A picked connection starts a new run; the site tree is made on it (the panes of the
        /// previous connection close).
        /// </summary>
        private void ConnectionSelected(object sender, EventArgs e)
        {
            var connection = ConnectionExplorer.Connection;
            if (connection == null)
                return;
            try
            {
                var previous = _migrationBaseFactory?.MigrationConfig?.Scope;
                ListPermissionsView = null;
                ManageView = null;
                _selectedLists = new List<Resource>();
                NotifyOfPropertyChange(() => CanGrantPermissions);
                _migrationBaseFactory = NewRun(_scope, connection);
                _connection = connection;
                var explorer = new SiteExplorerBase { MigrationBaseFactory = _migrationBaseFactory, MigrationConfig = _migrationBaseFactory.MigrationConfig };
                SiteTreeViewModel = new SiteTreeViewModel(_migrationBaseFactory, _eventAggregator, _connection, explorer) { ViewModelId = ViewModelId };
                previous?.Dispose();
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        public ConnectionDropdownViewModel ConnectionExplorer
        {
            get { return connectionExplorer; }
            set { connectionExplorer = value; NotifyOfPropertyChange(() => ConnectionExplorer); }
        }

        /// <summary>The add-connection area the picker's first entry opens.</summary>
        public WPF.App.Dialogs.AddConnectionDialogViewModel AddConnectionDialogViewModel
        {
            get { return addConnectionDialogViewModel; }
            set { addConnectionDialogViewModel = value; NotifyOfPropertyChange(() => AddConnectionDialogViewModel); }
        }

        public bool IsAddConnectionDialogVisible
        {
            get { return isAddConnectionDialogVisible; }
            set { isAddConnectionDialogVisible = value; NotifyOfPropertyChange(() => IsAddConnectionDialogVisible); }
        }

        /// <summary>This screen's picker asked for a new connection: the add-connection area shows.</summary>
        public void Handle(AddConnectionMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            if (AddConnectionDialogViewModel == null || AddConnectionDialogViewModel.EventAggregator == null)
                AddConnectionDialogViewModel = new WPF.App.Dialogs.AddConnectionDialogViewModel(_eventAggregator, _connectionManager, _temporaryConnectionManager, ViewModelId);
            AddConnectionDialogViewModel.Handle(message);
            IsAddConnectionDialogVisible = true;
        }

        public void Handle(CloseDialogMessage message)
        {
            if (message.ViewModelId == ViewModelId)
                IsAddConnectionDialogVisible = false;
        }

        /// <summary>The lists ticked on the manage pane's lists tab: GrantPermissions gives permissions on them.</summary>
        public void Handle(SiteObjectSelectedMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            _selectedLists = message.Resources ?? new List<Resource>();
            NotifyOfPropertyChange(() => CanGrantPermissions);
        }

        /// <summary>Tells this screen's tree messages from those of trees in dialogs.</summary>
        public Guid ViewModelId { get; }

        public SiteTreeViewModel SiteTreeViewModel
        {
            get { return siteTreeViewModel; }
            set
            {
                siteTreeViewModel = value;
                NotifyOfPropertyChange(() => SiteTreeViewModel);
            }
        }

        public ManagePermissionsViewModel ManageView
        {
            get { return manageView; }
            set
            {
                manageView = value;
                NotifyOfPropertyChange(() => ManageView);
            }
        }

        public Screen ListPermissionsView
        {
            get { return listPermissionsView; }
            set
            {
                listPermissionsView = value;
                NotifyOfPropertyChange(() => ListPermissionsView);
            }
        }

        public bool IsTreeCollapsed
        {
            get { return isTreeCollapsed; }
            set
            {
                isTreeCollapsed = value;
                NotifyOfPropertyChange(() => IsTreeCollapsed);
            }
        }

        /// <summary>
        /// A new selection in this screen's tree replaces the manage pane with one for the selected
        /// site; an empty selection clears it. Messages of other trees are ignored.
        /// </summary>
        public async void Handle(SiteChangedMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            try
            {
                ListPermissionsView = null;
                _selectedLists = new List<Resource>();
                NotifyOfPropertyChange(() => CanGrantPermissions);
                ManageView = message.Resource == null ? null
                    : new ManagePermissionsViewModel(_migrationBaseFactory, _eventAggregator, _dialogManager, _connection, message.Resource, ViewModelId);
                // The pane opens on its lists tab, so the site's lists and libraries load at once.
                if (ManageView != null)
                    await ManageView.GetLists();
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// A list chosen in the manage pane opens its permissions (a groups pane on the list) beside
        /// it; messages of other screens are ignored.
        /// </summary>
        public async void Handle(ShowListPermsMessage message)
        {
            if (message.ViewModelId != ViewModelId || message.Resource == null)
                return;
            try
            {
                var groups = new GroupsViewModel(_migrationBaseFactory, _eventAggregator, _dialogManager, _connection, message.Resource, ViewModelId, message.ListId);
                ListPermissionsView = groups;
                await groups.UpdateButtonNames(message.ListId);
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        public void CloseListPermissions()
        {
            ListPermissionsView = null;
        }

        /// <summary>Opens the dead accounts dialog (its own site tree) on this screen's connection.</summary>
        public async void OpenDeadAccounts()
        {
            if (_connection != null)
                await OpenDialog(new Dialogs.DeadAccountDialog.DeadAccountDialogViewModel(_migrationBaseFactory, _eventAggregator, _connection));
        }

        /// <summary>Opens the external users dialog (its own site tree) on this screen's connection.</summary>
        public async void OpenExternalUsers()
        {
            if (_connection != null)
                await OpenDialog(new Dialogs.ExternalUsersDialog.ExternalUsersDialogViewModel(_migrationBaseFactory, _eventAggregator, _connection));
        }

        /// <summary>Shows a dialog over the screen; true when it ended with Ok (its action ran).</summary>
        private async System.Threading.Tasks.Task<bool> OpenDialog(Dialogs.SecurityManagerDialogBase dialog)
        {
            try
            {
                dialog.DialogManager = _dialogManager;
                var result = await _dialogManager.ShowModalPopup(dialog, this);
                return result?.Result == MetroDialogResult.Ok;
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
                return false;
            }
        }

        /// <summary>Folds the site tree away or back.</summary>
        public void LeftBtn()
        {
            IsTreeCollapsed = !IsTreeCollapsed;
        }
    }
}

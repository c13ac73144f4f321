using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using System;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// The Security Manager screen: the site tree of the connected SharePoint site on the left
    /// and, for the site chosen in it, the manage-permissions pane; a list's permissions open in
    /// a pane of their own that CloseListPermissions shuts.
    /// </summary>
    public partial class SiteMangementViewModel : Screen, IHandle<SiteChangedMessage>, IHandle<ShowListPermsMessage>
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMetroDialogManager _dialogManager;
        private readonly Connection _connection;
        private SiteTreeViewModel siteTreeViewModel;
        private ManagePermissionsViewModel manageView;
        private Screen listPermissionsView;
        private bool isTreeCollapsed;

        /// <summary>The screen works on the run's destination SharePoint connection.</summary>
        public SiteMangementViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, IMetroDialogManager dialogManager)
        {
            _migrationBaseFactory = migrationBaseFactory;
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _connection = migrationBaseFactory.MigrationConfig.DestinationConnection;
            ViewModelId = Guid.NewGuid();
            DisplayName = "Security Manager";
            _eventAggregator.Subscribe(this);
            var explorer = new SiteExplorerBase { MigrationBaseFactory = migrationBaseFactory, MigrationConfig = migrationBaseFactory.MigrationConfig };
            SiteTreeViewModel = new SiteTreeViewModel(migrationBaseFactory, eventAggregator, _connection, explorer) { ViewModelId = ViewModelId };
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
            ListPermissionsView = null;
            ManageView = message.Resource == null ? null
                : new ManagePermissionsViewModel(_migrationBaseFactory, _eventAggregator, _dialogManager, _connection, message.Resource, ViewModelId);
            // The pane opens on its lists tab, so the site's lists and libraries load at once.
            if (ManageView != null)
                await ManageView.GetLists();
        }

        /// <summary>
        /// A list chosen in the manage pane opens its permissions (a groups pane on the list) beside
        /// it; messages of other screens are ignored.
        /// </summary>
        public async void Handle(ShowListPermsMessage message)
        {
            if (message.ViewModelId != ViewModelId || message.Resource == null)
                return;
            var groups = new GroupsViewModel(_migrationBaseFactory, _eventAggregator, _dialogManager, _connection, message.Resource, ViewModelId, message.ListId);
            ListPermissionsView = groups;
            try
            {
                await groups.UpdateButtonNames(message.ListId);
            }
            catch (Exception ex)
            {
                _migrationBaseFactory.MigrationConfig.Logger?.LogException(ex);
            }
        }

        public void CloseListPermissions()
        {
            ListPermissionsView = null;
        }

        /// <summary>Opens the dead accounts dialog (its own site tree) on this screen's connection.</summary>
        public async void OpenDeadAccounts()
        {
            await OpenDialog(new Dialogs.DeadAccountDialog.DeadAccountDialogViewModel(_migrationBaseFactory, _eventAggregator, _connection));
        }

        /// <summary>Opens the external users dialog (its own site tree) on this screen's connection.</summary>
        public async void OpenExternalUsers()
        {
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
                _migrationBaseFactory.MigrationConfig.Logger?.LogException(ex);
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

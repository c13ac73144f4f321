/*
 * Lists saved SharePoint and Microsoft connections, filters them by search text and opens an add
 * or edit panel for them. LoadConnections runs from the constructor and again after matching
 * AutoConnectMessage events. It rebuilds two lists that hold the same objects: _allConnections is
 * the master list, and Connections is the bound view, which a search replaces with a filtered
 * copy. Typing restarts a 650 ms timer, and one tick of it runs SearchResources. The panel is
 * tagged with this instance's _viewModelId, so returning CloseDialogMessage and AutoConnectMessage
 * events can be matched to it.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SKGovernance.Services.Factory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using System.Windows;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.ConnectionControl
{
    public class ConnectionsControlViewModel : BaseWidgetScreen, IHandle<AutoConnectMessage>, IHandle<CloseDialogMessage>
    {
        public IMetroDialogManager _dialogManager { get; }
        private BindableCollection<Cyrenex.SPMigrator.Helper.Common.Connection> connections;
        private Cyrenex.SPMigrator.Helper.Common.Connection selectedConnection;
        /// <summary>
        /// Debounce timer: each keystroke restarts its 650 ms interval, so the search runs only
        /// after a pause that long. Its Elapsed event is raised on a thread-pool thread, not on the
        /// UI thread.
        /// </summary>
        private readonly System.Timers.Timer delayTimer =new System.Timers.Timer(650);
        /// <summary>
        /// Set once the Elapsed handler is attached, so repeated keystrokes subscribe
        /// DelayTimer_Elapsed only once.
        /// </summary>
        private bool _isFirstTimeSearched;
        private bool _isLoading;
        private readonly IConnectionManager _connectionManager;
        /// <summary>
        /// Master list of every loaded connection, in display order. Searches filter this list
        /// rather than Connections, so an empty search restores every entry.
        /// </summary>
        private List<Cyrenex.SPMigrator.Helper.Common.Connection> _allConnections;
        private readonly IMicrosoftConnectionManager _microsoftConnectionManager;
        private AddGovernanceConnectionViewModel addGovernanceConnectionViewModel;
        private Visibility addGovernanceConnectionVisibility = Visibility.Collapsed;

        public BindableCollection<Cyrenex.SPMigrator.Helper.Common.Connection> Connections
        {
            get { return connections; }
            set { connections = value; NotifyOfPropertyChange(() => Connections); }
        }

        public Cyrenex.SPMigrator.Helper.Common.Connection SelectedConnection
        {
            get { return selectedConnection; }
            set
            {
                selectedConnection = value;
                // Every assignment publishes ResetTeamValuesMessage for screen 1 of the parent
                // view model before the change notification, even when the value is null or the
                // same connection.
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 1, ViewModelId = ParentViewModelId });
                NotifyOfPropertyChange(() => SelectedConnection);
            }
        }
        public AddGovernanceConnectionViewModel AddGovernanceConnectionViewModel
        {
            get { return addGovernanceConnectionViewModel; }
            set
            {
                addGovernanceConnectionViewModel = value; NotifyOfPropertyChange(() => AddGovernanceConnectionViewModel);
            }
        }
        public Visibility AddGovernanceConnectionVisibility
        {
            get { return addGovernanceConnectionVisibility; }
            set { addGovernanceConnectionVisibility = value; NotifyOfPropertyChange(() => AddGovernanceConnectionVisibility); }
        }

        private Guid _viewModelId;
        private GovernanceConfigPackage governanceConfig;
        private IGovernanceBaseFactory _governanceBaseFactory;

        public ConnectionsControlViewModel(IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, Guid parentId, int nextScreenNumber)
            : base(eventAggregator, null, parentId)
        {
            _governanceBaseFactory = governanceBaseFactory;
            governanceConfig = _governanceBaseFactory.GovernanceConfigPackage;
            _connectionManager = IoC.Get<IConnectionManager>();
            _microsoftConnectionManager = IoC.Get<IMicrosoftConnectionManager>();
            NextScreenNumber = nextScreenNumber;
            _dialogManager = IoC.Get<IMetroDialogManager>();
            // Identity of this instance. It is passed to each AddGovernanceConnectionViewModel and
            // compared in both Handle methods, so messages tied to another widget's panel are
            // ignored.
            _viewModelId = System.Guid.NewGuid();
            LoadConnections();
        }

        /// <summary>
        /// Rebuilds both lists from scratch in this order: temporary connections sorted by
        /// SiteName, then stored connections sorted by SiteName, then Microsoft tenant accounts in
        /// the order their managers return them. For example, temporary sites B and A plus stored
        /// site C give A, B, C, followed by the Microsoft entries. Any exception is swallowed and
        /// keeps whatever was added up to that point, and HasItems is still recomputed.
        /// </summary>
        public void LoadConnections()
        {
            try
            {
                Connections = new BindableCollection<Cyrenex.SPMigrator.Helper.Common.Connection>();
                ITemporaryConnectionManager temporaryConnectionManager = IoC.Get<ITemporaryConnectionManager>();
                var plainConnections = temporaryConnectionManager.GetAllConnection();
                Connections.AddRange(plainConnections.OrderBy(s => s.SiteName));
                var encryptedCredentials = _connectionManager.GetAllConnection();
                _allConnections = new();
                // _allConnections gets the same objects in the same order as Connections, so an
                // object removed from one list can also be removed from the other.
                _allConnections.AddRange(plainConnections.OrderBy(s => s.SiteName));
                _allConnections.AddRange(encryptedCredentials.OrderBy(s => s.SiteName));
                Connections.AddRange(encryptedCredentials.OrderBy(s => s.SiteName));
                FillMicrosoftConnections();
            }
            catch
            {
            }
            HasItems = Connections?.Count > 0;
        }

        /// <summary>
        /// Appends the stored Microsoft accounts to the list returned by the temporary manager.
        /// Each account is then wrapped in an Office 365 Connection whose Basic credentials carry
        /// the account's display id and password.
        /// </summary>
        private void FillMicrosoftConnections()
        {
            ITemporaryMicrosoftConnectionManager _temporaryMicrosoftConnectionManager = IoC.Get<ITemporaryMicrosoftConnectionManager>();
            List<Cyrenex.SPMigrator.Helper.Common.MicrosoftConnection> allMicrosoftConnections = _temporaryMicrosoftConnectionManager.GetAllMicrosoftConnections();
            allMicrosoftConnections.AddRange(_microsoftConnectionManager.GetAllMicrosoftConnection());
            // Materialised once, so _allConnections and Connections hold the same Connection
            // objects for each tenant account.
            var fromMicrosoftConnections = allMicrosoftConnections.Select(user => new Cyrenex.SPMigrator.Helper.Common.Connection
            {
                MicrosoftConnections = new List<MicrosoftConnection> { user },
                IsNew = false,
                SPVersion = SharePointVersion.SharepointOnline,
                SharePointVersion = "Office 365",
                TenantName = user.TenantName,
                Credentials = new Basic()
                {
                    UserName = user.DisplayableId,
                    DecryptedPassword = user.Password
                },
                AuthenticationType = user.AuthenticationType,
                ConnectedDate = user.ConnectedDate,
                Environment = SharePointEnvironment.Production
            }).ToList();

            _allConnections.AddRange(fromMicrosoftConnections);
            Connections.AddRange(fromMicrosoftConnections);
        }

        public void OnItemDoubleClick()
        {
            if (SelectedConnection != null)
                NavigateToNextScreen();
        }

        /// <summary>
        /// Each call builds a new panel view model, whereas EditConnection reuses an existing one.
        /// </summary>
        public void AddNewConnection()
        {
            AddGovernanceConnectionViewModel = new AddGovernanceConnectionViewModel(EventAggregator,
                 _dialogManager, _connectionManager, _governanceBaseFactory,_viewModelId);
            AddGovernanceConnectionVisibility = Visibility.Visible;
            ClearSearchText();
        }

        /// <summary>
        /// The first call attaches the Elapsed handler. An idle timer is started; a running one is
        /// switched off and on, which restarts the 650 ms interval. So typing "abc" quickly gives
        /// one search 650 ms after the "c". The text argument is not read, because the search uses
        /// SearchText, and nothing happens while _isLoading is set.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isLoading)
            {
                if (!_isFirstTimeSearched)
                {
                    delayTimer.Elapsed += DelayTimer_Elapsed;
                    _isFirstTimeSearched = true;
                }
                if (!delayTimer.Enabled)
                {
                    delayTimer.Enabled = true;
                }
                else
                {
                    delayTimer.AutoReset = false;
                    delayTimer.Enabled = false;
                    delayTimer.Enabled = true;
                }
            }
        }

        private void DelayTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Disabling the timer here makes each burst of typing produce a single tick.
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        /// Matches case-insensitively on SiteUrl, SiteName, the credential user name or the
        /// SPVersion enum name. For example, "online" matches every Microsoft entry, because
        /// SharePointVersion.SharepointOnline.ToString() contains it. An empty SiteName or user
        /// name is skipped rather than tested, and empty search text shows a copy of the whole
        /// master list.
        /// </summary>
        public void SearchResources()
        {
            delayTimer.Enabled = false;
            if (!string.IsNullOrEmpty(SearchText))
            {
                Connections = new BindableCollection<Cyrenex.SPMigrator.Helper.Common.Connection>(_allConnections.Where(c => c.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)
                || (!string.IsNullOrEmpty(c.SiteName) && c.SiteName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) || (c.Credentials==null||string.IsNullOrEmpty(c.Credentials.UserName)?false:c.Credentials.UserName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                || c.SPVersion.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)));
            }
            else
            {
                Connections = new BindableCollection<Cyrenex.SPMigrator.Helper.Common.Connection>(_allConnections);
            }
            HasItems = Connections.Count > 0;
        }
       
        /// <summary>
        /// Fills the shared panel from an existing connection and shows it; connections using
        /// GraphToken authentication are left alone. The connection object itself is placed in the
        /// governance config package, so the panel works on that same instance. Null credentials
        /// raise an exception that is logged, and the panel's visibility is then left unchanged.
        /// </summary>
        public void EditConnection(Cyrenex.SPMigrator.Helper.Common.Connection connection)
        {
            try
            {
                if (connection != null && connection.AuthenticationType != SKModels.AuthenticationType.GraphToken)
                {
                    connection.IsMenuButtonChecked = false;
                    if (this.AddGovernanceConnectionViewModel == null)
                        this.AddGovernanceConnectionViewModel = new AddGovernanceConnectionViewModel(EventAggregator,
                     _dialogManager, _connectionManager, _governanceBaseFactory,_viewModelId);
                    _governanceBaseFactory.GovernanceConfigPackage.Connection = connection;
                    this.AddGovernanceConnectionViewModel.SearchText = connection.SiteUrl;
                    this.AddGovernanceConnectionViewModel.IsSiteUrlDropDownOpen = false;
                    Basic basic = connection.Credentials;
                    this.AddGovernanceConnectionViewModel.AuthenticationType = connection.AuthenticationType;
                    this.AddGovernanceConnectionViewModel.IsAccessTokenAuth = connection.IsAccessTokenAuth;
                    this.AddGovernanceConnectionViewModel.SearchUserName = basic.UserName;
                    this.AddGovernanceConnectionViewModel.IsDropDownOpen = false;
                    this.AddGovernanceConnectionViewModel.Password = basic.Password;
                    AddGovernanceConnectionVisibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                governanceConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Asks for confirmation first. On Ok it deletes the connection from its store, removes the
        /// same object from both lists and broadcasts a Delete AutoConnectMessage. Microsoft
        /// entries are deleted through their first MicrosoftConnections item, the single account
        /// that FillMicrosoftConnections wrapped. This class's Handle ignores Delete mode, so no
        /// reload follows.
        /// </summary>
        public async void DeleteConnection(Cyrenex.SPMigrator.Helper.Common.Connection connection)
        {
            connection.IsMenuButtonChecked = false;
            var result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
            if (result == MetroDialogResult.Ok)
            {
                if (connection.IsMicrosoftConnection)
                {
                    _microsoftConnectionManager.DeleteMicrosoftConnection(connection.MicrosoftConnections[0]);
                }
                else
                {
                    _connectionManager.DeleteConnection(connection);
                }
                Connections.Remove(connection);
                // The display list and the master list both remove this object.
                _allConnections.Remove(connection);
                EventAggregator.PublishOnBackgroundThread(new AutoConnectMessage { Connection = connection, Mode = ConnectionSaveMode.Delete });
                HasItems = Connections.Count > 0;
            }
        }
        /// <summary>
        /// Navigates to the NextScreenNumber given to the constructor, on behalf of the parent view
        /// model.
        /// </summary>
        public void NavigateToNextScreen()
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        /// <summary>
        /// Hides the panel only when the closing dialog is this instance's
        /// AddGovernanceConnectionViewModel.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message.ViewModelId == this._viewModelId)
            {
                if (message.DialogType == typeof(AddGovernanceConnectionViewModel))
                {
                    AddGovernanceConnectionVisibility = Visibility.Collapsed;
                }
            }
        }

        public void Handle(AutoConnectMessage message)
        {
            // Because && binds tighter than ||, an Edit message must carry this instance's id, but
            // an Add message reloads the list whatever its id; Delete never triggers a reload.
            if (message.ViewModelId == this._viewModelId && message.Mode == ConnectionSaveMode.Edit
                || message.Mode == ConnectionSaveMode.Add)
            {
                LoadConnections();
                AddGovernanceConnectionVisibility = Visibility.Collapsed;
            }
        }
    }
}

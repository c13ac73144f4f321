using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using Connection = Cyrenex.SPMigrator.Helper.Common.Connection;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// The source connection step of the SharePoint to Teams wizard: the saved and temporary
    /// SharePoint connections, searched by address, name or user. Picking one resets the later
    /// steps of the wizard (ParentViewModelId); a double click moves on to the step numbered
    /// NextScreenNumber. The add area (AddConnectionViewModel, the app's add-connection form)
    /// is shown inside this step and the connection it saves is selected.
    /// </summary>
    public class ConnectionsControlViewModel : BaseWidgetScreen, IHandle<AutoConnectMessage>, IHandle<CloseDialogMessage>
    {
        private readonly IConnectionManager _connectionManager;
        /// <summary>Ties this list to the add area it opens: its save and close messages carry this id.</summary>
        private readonly Guid _viewModelId = Guid.NewGuid();
        private List<Connection> _allConnections = new List<Connection>();
        private BindableCollection<Connection> connections = new BindableCollection<Connection>();
        private Connection selectedConnection;
        private AddConnectionDialogViewModel addConnectionViewModel;

        public ConnectionsControlViewModel(IConnectionManager connectionManager, IEventAggregator eventAggregator,
            IMigrationBaseFactory migrationBaseFactory, Guid viewModelId, int screenPosition)
            : base(eventAggregator, migrationBaseFactory, viewModelId)
        {
            _connectionManager = connectionManager;
            NextScreenNumber = screenPosition;
        }

        public BindableCollection<Connection> Connections
        {
            get { return connections; }
            set { connections = value; NotifyOfPropertyChange(() => Connections); }
        }

        public Connection SelectedConnection
        {
            get { return selectedConnection; }
            set
            {
                selectedConnection = value;
                // The source changed: every later step is built again.
                EventAggregator?.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 1, ViewModelId = ParentViewModelId });
                NotifyOfPropertyChange(() => SelectedConnection);
            }
        }

        /// <summary>The add-connection form shown in this step; null while closed.</summary>
        public AddConnectionDialogViewModel AddConnectionViewModel
        {
            get { return addConnectionViewModel; }
            set { addConnectionViewModel = value; NotifyOfPropertyChange(() => AddConnectionViewModel); }
        }

        /// <summary>Temporary connections of this run first, then the saved ones, each sorted by name.</summary>
        public void LoadConnections()
        {
            var all = new List<Connection>();
            try
            {
                var temporary = IoC.Get<ITemporaryConnectionManager>()?.GetAllConnection();
                if (temporary != null)
                    all.AddRange(temporary.OrderBy(c => c.SiteName));
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
            }
            try
            {
                all.AddRange(_connectionManager.GetAllConnection().OrderBy(c => c.SiteName));
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
            }
            _allConnections = all;
            SearchResources();
        }

        public void SearchTextChanged(string text)
        {
            SearchText = text;
            SearchResources();
        }

        /// <summary>Case-insensitive match on the site address, site name or user name; empty shows all.</summary>
        public void SearchResources()
        {
            IEnumerable<Connection> found = _allConnections;
            if (!string.IsNullOrEmpty(SearchText))
                found = _allConnections.Where(c => MatchesSearch(c.SiteUrl) || MatchesSearch(c.SiteName) || MatchesSearch(c.Credentials?.UserName));
            Connections = new BindableCollection<Connection>(found);
            HasItems = Connections.Count > 0;
        }

        private bool MatchesSearch(string value)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf(SearchText, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchText = string.Empty;
                SearchResources();
            }
        }

        public void AddNewConnection()
        {
            if (AddConnectionViewModel == null)
                AddConnectionViewModel = new AddConnectionDialogViewModel(EventAggregator, _connectionManager,
                    IoC.Get<ITemporaryConnectionManager>(), _viewModelId, MigrationBaseFactory);
            // Starts the form over, from what was typed in the search box.
            AddConnectionViewModel.Handle(new AddConnectionMessage { ViewModelId = _viewModelId, SiteUrl = SearchText });
        }

        public void OnItemDoubleClick()
        {
            if (SelectedConnection != null)
                NavigateToNextScreen();
        }

        public void NavigateToNextScreen()
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        /// <summary>The add area of this step saved a connection: the list is read again and it is selected.</summary>
        public void Handle(AutoConnectMessage message)
        {
            if (message == null || message.ViewModelId != _viewModelId || message.Mode != ConnectionSaveMode.Add)
                return;
            LoadConnections();
            SelectedConnection = Connections.FirstOrDefault(c => c.Id == message.Connection?.Id) ?? message.Connection;
        }

        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == _viewModelId && message.DialogType == typeof(AddConnectionDialogViewModel))
            {
                EventAggregator.Unsubscribe(AddConnectionViewModel);
                AddConnectionViewModel = null;
            }
        }
    }
}

/*
 * Backs a searchable connection picker that keeps two lists: AllConnections holds every loaded
 * entry and is the source for filtering, while Connections is the list that is shown and starts
 * with a blank Connection. LoadConnections fills both lists from the temporary and saved
 * SharePoint connection managers, then FillMicrosoftConnections adds Microsoft accounts wrapped as
 * Connection objects. Setting SearchText rebuilds Connections from AllConnections. Setting
 * Connection either raises ConnectionSelected or, for an entry flagged IsNew, publishes an
 * AddConnectionMessage through the event aggregator. AddNewConnection and
 * AddMicrosoftConnectionToList reload both lists and then select the matching entry.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Teams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Web.Services.Description;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    public class ConnectionDropdownViewModel : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// The view model's only unmanaged-style resource; it is released only through
        /// Dispose(true).
        /// </summary>
        readonly SafeHandle _handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);
        private bool _disposed;

        /// <summary>
        /// SuppressFinalize stops the finalizer below from running on a disposed instance, so the
        /// finalizer's event-aggregator unsubscribe does not happen on this path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (_disposed)
                return;

            if (disposing)
            {
                _handle.Dispose();
            }

            _disposed = true;
        }

        private string waterMark;
        public string WaterMark
        {
            get { return waterMark; }
            set
            {
                waterMark = value;
                NotifyOfPropertyChange(() => WaterMark);
            }
        }

        private Connection connection;
        public Connection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                // Null clears the selection. An IsNew entry is never stored: it asks for the
                // add-connection form, and the previous selection stays. Any other value is
                // stored. The change notification fires in every case, so the view re-reads the
                // current value.
                if (value == null)
                    connection = value;
                else if (value.IsNew)
                {
                    value.IsNew = false;
                    ShowAddConnectionForm();
                }
                else
                {
                    // ConnectionSelected is raised only when the new value differs from the
                    // current one under ==.
                    if (Connection == value)
                        connection = value;
                    else
                    {
                        connection = value;
                        ConnectionSelected(this, new EventArgs());
                    }
                    // Going through the SearchText setter rebuilds Connections as the full list.
                    if (!string.IsNullOrEmpty(SearchText))
                        SearchText = null;
                }
                NotifyOfPropertyChange(() => Connection);
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Percent escapes are decoded before leading spaces are trimmed; for example
                // "%20team" becomes " team" and then "team". Null and empty values are stored
                // unchanged.
                searchText = (!string.IsNullOrEmpty(value) ? Uri.UnescapeDataString(value).TrimStart() : value);
                NotifyOfPropertyChange(() => SearchText);

                if (AllConnections != null)
                {
                    // The stored text is also trimmed at the end and lowercased, so the matching
                    // is case-insensitive.
                    string tempSearchText = searchText?.ToLower()?.Trim();

                    // The emptiness test uses the raw value. Whitespace-only input therefore trims
                    // to "", and Contains("") matches every entry. Microsoft entries match when
                    // any account's tenant name or displayable id contains the text. Other entries
                    // match on SiteUrl. Results are ordered by SiteUrl length, so "a.com/x" comes
                    // before "a.com/xyz".
                    Connections = string.IsNullOrEmpty(value) ? new BindableCollection<Connection>(AllConnections) :
                   new BindableCollection<Connection>(AllConnections.Where(s => s.IsMicrosoftConnection ? (s.MicrosoftConnections != null && s.MicrosoftConnections.Any(user => (!(string.IsNullOrEmpty(user.TenantName)) && user.TenantName.ToLower().Contains(tempSearchText)) || ((!string.IsNullOrEmpty(user.DisplayableId)) && user.DisplayableId.ToLower().Contains(tempSearchText))))
                                : s.SiteUrl.ToLower().Contains(tempSearchText)).OrderBy(s => s.SiteUrl?.Length));
                    // Puts the blank entry back at the top of every filtered list.
                    Connections.Insert(0, new Connection());
                }
            }
        }

        private BindableCollection<Connection> connections;
        public BindableCollection<Connection> Connections
        {
            get
            {
                return connections;
            }
            set
            {
                connections = value;
                NotifyOfPropertyChange(() => Connections);
            }
        }

        /// <summary>
        /// The empty delegate lets the setter raise the event without a null check.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionSelected = delegate { };

        /// <summary>
        /// Holds no blank entry. It stays null until LoadConnections gets past the saved-connection
        /// fetch, and SearchText skips filtering until then.
        /// </summary>
        private List<Connection> AllConnections { get; set; }
        private IConnectionManager ConnectionManager { get; set; }
        private IEventAggregator EventAggregator { get; set; }
        private IMicrosoftConnectionManager _microsoftConnectionManager;
        public Guid ParentId { get; set; }
        /// <summary>
        /// Without a placeholder the watermark defaults to "Search Site". Loading runs right away,
        /// so both lists are filled once construction finishes.
        /// </summary>
        public ConnectionDropdownViewModel(IConnectionManager connectionManager,
            IEventAggregator eventAggregator, Guid parentId, string placeHolder = null)
        {
            ConnectionManager = connectionManager;
            if (string.IsNullOrEmpty(placeHolder))
                WaterMark = "Search Site";
            else
                WaterMark = placeHolder;
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);
            ParentId = parentId;
            ConnectionSelected += (s, e) => { };
            _microsoftConnectionManager = IoC.Get<IMicrosoftConnectionManager>();
            LoadConnections();
        }

        ~ConnectionDropdownViewModel()
        {
            AllConnections = null;
            Connections = null;
            ConnectionSelected -= (s, e) => { };
            EventAggregator.Unsubscribe(this);
            ConnectionManager = null;
            Dispose(false);
        }

        /// <summary>
        /// Any exception is swallowed. Connections may then be left partly filled and
        /// AllConnections may be unset or partial.
        /// </summary>
        public void LoadConnections()
        {
            try
            {
                Connections = new BindableCollection<Connection>();
                var tempConnectionManager = IoC.Get<ITemporaryConnectionManager>();
                var tempConnectionList = tempConnectionManager.GetAllConnection();
                // Inserts into the list returned by the manager. The OrderBy on the next line
                // decides where the blank entry ends up in Connections.
                tempConnectionList.Insert(0, new Connection());
                Connections.AddRange(tempConnectionList.OrderBy(s => s.SiteName));

                var connectionList = ConnectionManager.GetAllConnection();
                AllConnections = new List<Connection>();
                // Skip(1) drops the blank entry inserted at index 0, so AllConnections holds only
                // real connections.
                AllConnections.AddRange(tempConnectionList.Skip(1).OrderBy(s => s.SiteName));
                AllConnections.AddRange(connectionList.OrderBy(s => s.SiteName));
                Connections.AddRange(connectionList.OrderBy(s => s.SiteName));
                

                FillMicrosoftConnections();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each temporary and saved Microsoft account becomes an Office 365 production Connection
        /// whose credentials come from the account's displayable id and password. These entries are
        /// appended after the SharePoint entries and are not sorted.
        /// </summary>
        private void FillMicrosoftConnections()
        {
            var tempConnectionManager = IoC.Get<ITemporaryMicrosoftConnectionManager>();
            var tempConnectionList = tempConnectionManager.GetAllMicrosoftConnections();
            tempConnectionList.AddRange(_microsoftConnectionManager.GetAllMicrosoftConnection());
            // The deferred Select runs once for each AddRange below, so AllConnections and
            // Connections get separate Connection objects for the same account.
            var microsoftConnections = tempConnectionList.Select(user => new Connection()
            {
                Id = user.Id,
                MicrosoftConnections = new List<MicrosoftConnection>() { user },
                IsNew = false,
                SPVersion = SharePointVersion.Office365,
                SharePointVersion = "Office 365",
                TenantName = user.TenantName,
                Credentials = new Basic() { UserName = user.DisplayableId, DecryptedPassword = user.Password },
                AuthenticationType = user.AuthenticationType,
                ConnectedDate = user.ConnectedDate,
                Environment = SharePointEnvironment.Production
            });

            AllConnections.AddRange(microsoftConnections);
            Connections.AddRange(microsoftConnections);
        }
        private void ShowAddConnectionForm()
        {
            // SearchText must be read before it is cleared. ParentId tells receivers which parent
            // the request came from.
            EventAggregator.PublishOnUIThread(new AddConnectionMessage() { ViewModelId = ParentId, SiteUrl = SearchText });
            SearchText = null;
        }

        public void ClearConnection()
        {
            // Goes through the setter, so ConnectionSelected is not raised.
            Connection = null;
        }

        public void AddNewConnection(AutoConnectMessage message)
        {
            LoadConnections();
            // Matches on both Id and AuthenticationType. When nothing matches the result is null,
            // which clears the selection.
            Connection = Connections.FirstOrDefault(s => s.Id == message.Connection.Id && message.Connection.AuthenticationType == s.AuthenticationType);
        }

        public void AddMicrosoftConnectionToList(MicrosoftConnection microsoftConnection)
        {
            LoadConnections();
            // Compares only the first wrapped account, which is the only one
            // FillMicrosoftConnections creates.
            Connection = Connections.FirstOrDefault(s => s.MicrosoftConnections != null && s.MicrosoftConnections.Count > 0 && s.MicrosoftConnections[0].Id == microsoftConnection.Id && s.MicrosoftConnections[0].AuthenticationType == microsoftConnection.AuthenticationType);
        }

        public void SaveTempMicrosoftConnection(MicrosoftConnection microsoftConnection)
        {
            var connectionManager = IoC.Get<ITemporaryMicrosoftConnectionManager>();
            // Does not reload the lists, so the account shows up only after the next
            // LoadConnections.
            connectionManager.SaveMicrosoftConnection(microsoftConnection.ToTemporaryMicrosoftConnection());

        }
    }
}

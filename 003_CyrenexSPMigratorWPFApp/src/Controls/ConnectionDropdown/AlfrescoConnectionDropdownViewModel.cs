/*
 * Holds the state behind an Alfresco connection dropdown: a selectable list built from temporary
 * and saved connections, plus a search box that filters it by site URL. The constructor subscribes
 * to the event aggregator and fills the list at once. A user's pick goes through the Connection
 * setter. Picking an entry flagged IsNew publishes an AddConnectionMessage instead of selecting
 * it. Picking any other entry raises ConnectionSelected and clears the search. An incoming
 * AutoAlfrescoConnectMessage reloads the list and may select the announced connection.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown
{
    public class AlfrescoConnectionDropdownViewModel : PropertyChangedBase, IDisposable, IHandle<AutoAlfrescoConnectMessage>
    {
        #region IDisposable Support

        /// <summary>
        /// Set by the first Dispose call so later calls return early and _handle is disposed only
        /// once.
        /// </summary>
        private bool _disposed;
        private readonly SafeHandle _handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);
        private string waterMark;
        private AlfrescoConnection connection;
        private string searchText;
        private BindableCollection<AlfrescoConnection> connections;
        private IEventAggregator _eventAggregator;
        private ConnectionLocator _connectionLocator;

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer passes false here, so in that path only the flag is set and _handle is
        /// left to its own finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _handle.Dispose();
            }
            _disposed = true;
        }
        #endregion

        #region Props
        public string WaterMark
        {
            get { return waterMark; }
            set { waterMark = value; NotifyOfPropertyChange(() => WaterMark); }
        }
        /// <summary>
        /// Selection rules: null clears quietly, an IsNew entry starts the add-connection flow, and
        /// a different real entry raises ConnectionSelected.
        /// </summary>
        public AlfrescoConnection Connection
        {
            get { return connection; }
            set
            {
                // Clearing raises no ConnectionSelected; bound views still get the change
                // notification below.
                if (value == null)
                    connection = value;
                else if (value.IsNew)
                {
                    // The flag is reset so the same entry will not start the add flow again, and
                    // the stored selection is left unchanged.
                    value.IsNew = false;
                    AddConnection();
                }
                else
                {
                    // Reselecting the current item raises no event, so listeners only hear about
                    // real changes.
                    if (this.Connection == value)
                        connection = value;
                    else
                    {
                        connection = value;
                        ConnectionSelected(this, new EventArgs());
                    }
                    // Setting SearchText to null also rebuilds Connections from the full list.
                    if (!string.IsNullOrEmpty(SearchText))
                        SearchText = null;
                }
                NotifyOfPropertyChange(() => Connection);
            }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Typed text is URL-unescaped and stripped of leading whitespace, so "my%20site"
                // is stored as "my site".
                searchText = !string.IsNullOrEmpty(value) ? Uri.UnescapeDataString(value).TrimStart(Array.Empty<char>()) : value;
                NotifyOfPropertyChange(() => SearchText);

                // AllConnections is null until LoadConnections has run, and no filtering happens
                // before that.
                if (AllConnections != null)
                {
                    if (string.IsNullOrEmpty(value))
                        Connections = new BindableCollection<AlfrescoConnection>(AllConnections);
                    else
                        Connections = new BindableCollection<AlfrescoConnection>(AllConnections.Where(s => s.SiteUrl.ToLower().Contains(searchText.ToLower().Trim())).OrderBy(s => s.SiteUrl.Length));
                    // The filtered list is sorted by URL length, so shorter URLs containing the
                    // text come first. A blank entry is placed back at the top in every case.
                    Connections.Insert(0, new AlfrescoConnection());
                }
            }
        }
        public BindableCollection<AlfrescoConnection> Connections
        {
            get { return connections; }
            set { connections = value; NotifyOfPropertyChange(() => Connections); }
        }
        /// <summary>
        /// The unfiltered list without the blank entry: temporary connections first, then saved
        /// ones, each group sorted by SiteUrl.
        /// </summary>
        private List<AlfrescoConnection> AllConnections { get; set; }
        private IAlfrescoConnectionManager ConnectionManager { get; set; }
        public Guid ParentId { get; set; }

        public event EventHandler<EventArgs> ConnectionSelected = delegate { };
        #endregion

        #region Constructor
        /// <summary>
        /// An empty or null placeHolder falls back to the default watermark. Subscribing must
        /// happen before any AutoAlfrescoConnectMessage can reach this instance.
        /// </summary>
        public AlfrescoConnectionDropdownViewModel(IAlfrescoConnectionManager connectionManager, ConnectionLocator connectionLocator, IEventAggregator eventAggregator, Guid parentId, string placeHolder = null)
        {
            ConnectionManager = connectionManager;
            _connectionLocator = connectionLocator;
            if (string.IsNullOrEmpty(placeHolder))
                WaterMark = "Search Source Site";
            else
                WaterMark = placeHolder;
            this._eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            ParentId = parentId;
            ConnectionSelected += (s, e) => { };
            LoadConnections();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Drops references and unsubscribes from the aggregator, then runs the dispose path with
        /// disposing false.
        /// </summary>
        ~AlfrescoConnectionDropdownViewModel()
        {
            AllConnections = null;
            Connections = null;
            ConnectionSelected -= (s, e) => { };
            _eventAggregator.Unsubscribe(this);
            ConnectionManager = null;
            Dispose(false);
        }
        #endregion

        #region Methods
        private void LoadConnections()
        {
            Connections = new BindableCollection<AlfrescoConnection>();
            var temporaryConnectionManager = IoC.Get<ITemporaryAlfrescoConnectionManager>();
            var temporaryConnections = temporaryConnectionManager.GetAllAlfrescoConnections();

            // The blank entry is inserted before sorting, so it is sorted along with the temporary
            // connections in the displayed list.
            temporaryConnections.Insert(0, new AlfrescoConnection());
            Connections.AddRange(temporaryConnections.OrderBy(s => s.SiteUrl));

            var savedConnections = ConnectionManager.GetAllAlfrescoConnections();
            AllConnections = new List<AlfrescoConnection>();
            // Skip(1) drops the blank entry inserted at index 0, so AllConnections holds only real
            // connections.
            AllConnections.AddRange(temporaryConnections.Skip(1).OrderBy(s => s.SiteUrl));
            AllConnections.AddRange(savedConnections.OrderBy(s => s.SiteUrl));
            Connections.AddRange(savedConnections.OrderBy(s => s.SiteUrl));
        }
        private void AddConnection()
        {
            // The browser is collapsed synchronously before the add request is published, and the
            // flag is cleared.
            if (IsWebBrowserVisible)
            {
                var browserVisibility = new BrowserVisibilityMessage() { ViewModelId = this.ParentId, WebBrowserVisibility = Visibility.Collapsed };
                this._eventAggregator.PublishOnCurrentThread(browserVisibility);
                IsWebBrowserVisible = false;
            }
            // The current search text is sent as the proposed SiteUrl. It is read here, before the
            // next line clears it.
            this._eventAggregator.PublishOnUIThread(new AddConnectionMessage() { ViewModelId = this.ParentId, ConnectionType = ConnectionType.Alfresco, SiteUrl = this.SearchText });
            SearchText = null;
        }

        public void ClearConnection()
        {
            Connection = null;
        }

        private bool IsWebBrowserVisible { get; set; }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The list is always reloaded, even when the message is not meant for this dropdown.
        /// </summary>
        public void Handle(AutoAlfrescoConnectMessage message)
        {
            LoadConnections();
            // This dropdown reacts when the message names its ParentId, or when its current
            // selection has the same SiteUrl, ignoring case.
            if (this.ParentId == message.ViewModelId || (Connection != null && Connection.SiteUrl.ToLower() == message.Connection.SiteUrl.ToLower()))
            {
                // A selection is replaced only if nothing is selected, the Ids match, or the
                // locators are equal. Assignment goes through the Connection setter, so
                // ConnectionSelected fires if the item differs, and a missing Id clears the
                // selection.
                if ((Connection == null || Connection.Id == message.Connection.Id) || this._connectionLocator == message.ConnectionLocator)
                    Connection = Connections.FirstOrDefault(s => s.Id == message.Connection.Id);
            }
        }
        #endregion
    }
}

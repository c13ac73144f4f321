/*
 * Backs a searchable connection dropdown whose list combines temporary connections and saved
 * connections, with a blank Connection added as the first entry. Typing in SearchText rebuilds
 * Connections by filtering AllConnections. Picking an entry either raises ConnectionSelected or,
 * for an entry flagged IsNew, publishes an AddConnectionMessage that carries the typed text. The
 * instance subscribes to the event aggregator, reloads the list when it receives
 * AutoConnectMessage or Connection messages, and after an AutoConnectMessage it reselects the
 * matching entry. BrowserVisibilityMessage is tracked so the browser can be collapsed before an
 * add request is sent.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Microsoft.Win32.SafeHandles;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown
{
    public class ConnectionDropdownViewModel : PropertyChangedBase, IHandle<AutoConnectMessage>, IHandle<Connection>, IHandle<BrowserVisibilityMessage>, IDisposable
    {
        private bool _disposed = false;
        private string waterMark;
        private Connection connection;
        private string searchText;
        private BindableCollection<Connection> connections;

        // Instantiate a SafeHandle instance.
        private readonly SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Uses the usual dispose pattern: a second call returns at once, and the handle is
        /// disposed only on the explicit (disposing == true) path.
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

        public string WaterMark
        {
            get
            {
                return waterMark;
            }
            set
            {
                waterMark = value;
                NotifyOfPropertyChange(() => WaterMark);
            }
        }

        public Connection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                // Null clears the selection and does not raise ConnectionSelected.
                if (value != null)
                {
                    if (!value.IsNew)
                    {
                        // If the same connection is chosen again, it is only stored;
                        // ConnectionSelected fires only when the value differs from the current
                        // one.
                        if (Connection == value)
                        {
                            connection = value;
                        }
                        else
                        {
                            connection = value;
                            ConnectionSelected(this, new EventArgs());
                        }

                        // Clearing the filter after a choice makes the SearchText setter rebuild
                        // Connections from the full list.
                        if (!string.IsNullOrEmpty(this.SearchText))
                            this.SearchText = null; // AGAIN SET DEFAULT CONTENT                    
                    }
                    else
                    {
                        // The IsNew entry is never stored as the selection; the previous value
                        // stays, and the notification below makes the view read it again.
                        value.IsNew = false;
                        AddConnection();
                    }
                }
                else
                {
                    connection = value;
                }
                NotifyOfPropertyChange(() => Connection);
            }
        }

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                this.searchText = !string.IsNullOrEmpty(value) ? Uri.UnescapeDataString(value).TrimStart() : value;
                NotifyOfPropertyChange(() => SearchText);
                // The list is filtered only after LoadConnections has filled AllConnections.
                // Matching is a case-insensitive "contains" on SiteUrl, and shorter URLs come
                // first, e.g. searching "site" puts ".../site" before ".../sites/a".
                if (AllConnections != null)
                {
                    this.Connections = string.IsNullOrEmpty(value) ? new BindableCollection<Connection>(AllConnections)
                        : new BindableCollection<Connection>(AllConnections.Where(s => s.SiteUrl.ToLower().Contains(searchText.ToLower().Trim())).OrderBy(s => s.SiteUrl.Length));
                    // The blank entry goes back on top, just as LoadConnections adds it.
                    this.Connections.Insert(0, new Connection());
                }
            }
        }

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
        /// Holds every temporary and saved connection without the blank entry; SearchText filters
        /// it.
        /// </summary>
        private List<Connection> AllConnections { get; set; }

        private IConnectionManager ConnectionManager { get; set; }

        private ConnectionLocator ConnectionLocator { get; set; }

        private IEventAggregator EventAggregator { get; set; }

        public System.Guid ParentId { get; set; }

        /// <summary>
        /// Starts as a no-op handler, so raising the event never meets a null delegate.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionSelected = (s, e) => { };

        private bool IsWebBrowserVisible { get; set; }

        /// <summary>
        /// Without a placeholder, the watermark is chosen by whether this is the source or
        /// destination dropdown.
        /// </summary>
        public ConnectionDropdownViewModel(IConnectionManager connectionManager, ConnectionLocator connectionLocator, IEventAggregator eventAggregator, Guid parentId, string placeHolder = null)
        {
            this.ConnectionManager = connectionManager;
            ConnectionLocator = connectionLocator;
            if (string.IsNullOrEmpty(placeHolder))
                this.WaterMark = this.ConnectionLocator == ConnectionLocator.Source ? "Search Source Site" : "Search Destination Site";
            else
                this.WaterMark = placeHolder;
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);
            ParentId = parentId;

            this.ConnectionSelected += (s, e) => { };

            LoadConnections();
        }

        ~ConnectionDropdownViewModel()
        {
            this.AllConnections = null;
            this.Connections = null;
            this.ConnectionSelected -= (s, e) => { };
            this.EventAggregator.Unsubscribe(this);
            this.ConnectionManager = null;
            Dispose(false);
        }

        /// <summary>
        /// Skip(1) runs on the unsorted list, so it drops only the inserted blank entry. Each group
        /// is sorted by SiteName on its own, and temporary connections come before saved ones.
        /// </summary>
        private void LoadConnections()
        {
            Connections = new BindableCollection<Connection>();
            var TempConnectionManager = IoC.Get<ITemporaryConnectionManager>();
            var discoveredLocalFileSystem = TempConnectionManager.GetAllConnection();
            discoveredLocalFileSystem.Insert(0, new Connection());
            Connections.AddRange(discoveredLocalFileSystem.OrderBy(s => s.SiteName));

            var connections = this.ConnectionManager.GetAllConnection();
            this.AllConnections = new List<Connection>();
            AllConnections.AddRange(discoveredLocalFileSystem.Skip(1).OrderBy(s => s.SiteName));
            AllConnections.AddRange(connections.OrderBy(s => s.SiteName));
            this.Connections.AddRange(connections.OrderBy(s => s.SiteName));
        }

        private void AddConnection()
        {
            // The browser is hidden at once on the current thread before the add request is queued
            // to the UI thread.
            if (IsWebBrowserVisible)
            {
                var message = new BrowserVisibilityMessage() { ViewModelId = ParentId, WebBrowserVisibility = Visibility.Collapsed };
                EventAggregator.PublishOnCurrentThread(message);
                IsWebBrowserVisible = false;
            }

            // The typed search text is passed as SiteUrl, and then the filter is cleared.
            EventAggregator.PublishOnUIThread(new AddConnectionMessage() { ViewModelId = ParentId, ConnectionLocator = ConnectionLocator, SiteUrl = SearchText });

            SearchText = null;
        }

        public void ClearConnection()
        {
            Connection = null;
        }

        #region IHandle Implementation
        /// <summary>
        /// After reloading, the selection is reset in two cases: the message is aimed at this
        /// dropdown (same ParentId and locator), or it is an edit of the currently selected site
        /// URL. The entry is matched by Id and authentication type, so the selection becomes null
        /// if none matches.
        /// </summary>
        public void Handle(AutoConnectMessage message)
        {
            LoadConnections();

            if ((ParentId == message.ViewModelId && ConnectionLocator == message.ConnectionLocator)
                || (message.Mode == ConnectionSaveMode.Edit && Connection != null && Connection.SiteUrl.ToLower() == message.Connection.SiteUrl.ToLower()))
            {
                if (Connection == null || Connection.Id == message.Connection.Id || ConnectionLocator == message.ConnectionLocator)
                    Connection = this.Connections.FirstOrDefault(s => s.Id == message.Connection.Id && message.Connection.AuthenticationType == s.AuthenticationType);
            }

            // For OAuth connections with the same URL as the current selection, the first OAuth
            // entry with that URL is selected.
            if (message.Connection != null && message.Connection.AuthenticationType == AuthenticationType.OAuth && SKHelper.IsSameUrl(message.Connection.SiteUrl, Connection?.SiteUrl))
            {
                this.Connection = this.Connections.FirstOrDefault(s => s.AuthenticationType == AuthenticationType.OAuth && SKHelper.IsSameUrl(message.Connection.SiteUrl, s.SiteUrl));
            }
        }

        #endregion

        #region IHandle implementation
        /// <summary>
        /// IsNew is reset on the incoming connection before the lists are rebuilt from both
        /// managers.
        /// </summary>
        public void Handle(Connection message)
        {
            message.IsNew = false;
            LoadConnections();
        }
        #endregion

        /// <summary>
        /// This only ever sets the flag; AddConnection clears it after collapsing the browser.
        /// </summary>
        public void Handle(BrowserVisibilityMessage message)
        {
            if (message.WebBrowserVisibility == Visibility.Visible)
                IsWebBrowserVisible = true;
        }
    }
}

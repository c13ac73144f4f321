/*
 * Holds the state behind a dropdown of saved Microsoft user connections, filtered by DisplayableId
 * through a search box. The constructor subscribes to the event aggregator and loads the users. A
 * blank entry always sits at index 0. Picking an entry flagged IsNew publishes an
 * AddMicrosoftUserMessage. Picking any other entry raises UserSelected and clears the search. An
 * AutoConnectMicrosoftConnectionMessage for this dropdown's ParentId reloads the list and selects
 * the announced connection.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown
{
    public class MicrosoftUserDropdownViewModel : PropertyChangedBase, IHandle<AutoConnectMicrosoftConnectionMessage>
    {
        #region IDisposable Support

        /// <summary>
        /// Guards Dispose so _handle is disposed at most once.
        /// </summary>
        private bool _disposed;
        private readonly SafeHandle _handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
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
        private MicrosoftConnection microsoftConnection;

        public MicrosoftConnection MicrosoftConnection
        {
            get { return microsoftConnection; }
            set
            {
                // Null clears the selection without raising UserSelected.
                if (value == null)
                    microsoftConnection = value;
                else if (value.IsNew)
                {
                    // The flag is reset and the add-user request is published, but the stored
                    // selection stays as it was.
                    value.IsNew = false;
                    AddNewUser();
                }
                else
                {
                    // Reselecting the current item raises no UserSelected.
                    if (MicrosoftConnection == value)
                        microsoftConnection = value;
                    else
                    {
                        microsoftConnection = value;
                        UserSelected(this, new EventArgs());
                    }
                    // Clearing the search rebuilds MicrosoftConnections from the full list.
                    if (!string.IsNullOrEmpty(SearchText))
                        SearchText = null;
                }
                NotifyOfPropertyChange(() => MicrosoftConnection);
            }
        }
        private string searchText;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Input is URL-unescaped and left-trimmed, so "a%40b" becomes "a@b". Matching
                // ignores case and also trims trailing spaces.
                searchText = !string.IsNullOrEmpty(value) ? Uri.UnescapeDataString(value).TrimStart(Array.Empty<char>()) : value;
                NotifyOfPropertyChange(() => SearchText);

                if (_allMicrosoftConnections != null)
                {
                    if (string.IsNullOrEmpty(value))
                        MicrosoftConnections = new BindableCollection<MicrosoftConnection>(_allMicrosoftConnections);
                    else
                        MicrosoftConnections = new BindableCollection<MicrosoftConnection>(_allMicrosoftConnections.Where(s => s.DisplayableId.ToLower().Contains(searchText.ToLower().Trim())).OrderBy(s => s.DisplayableId.Length));
                    // Matches are ordered by DisplayableId length, and a blank entry is put back
                    // at the top.
                    MicrosoftConnections.Insert(0, new MicrosoftConnection());
                }
            }
        }

        private BindableCollection<MicrosoftConnection> microsoftConnections;

        public BindableCollection<MicrosoftConnection> MicrosoftConnections
        {
            get { return microsoftConnections; }
            set { microsoftConnections = value; NotifyOfPropertyChange(() => MicrosoftConnections); }
        }

        public event EventHandler<EventArgs> UserSelected = delegate { };
        public Guid ParentId { get; set; }

        /// <summary>
        /// The saved connections sorted by DisplayableId, without the blank entry. It stays null
        /// until LoadUsers runs, which turns off filtering.
        /// </summary>
        private List<MicrosoftConnection> _allMicrosoftConnections;
        private IMicrosoftConnectionManager _microsoftConnectionManager;
        private IEventAggregator _eventAggregator;
        private IMetroDialogManager _dialogManager;
        #endregion

        #region Constructor
        public MicrosoftUserDropdownViewModel(IMicrosoftConnectionManager microsoftConnectionManager, ConnectionLocator connectionLocator, IEventAggregator eventAggregator, IMetroDialogManager dialogManager, Guid parentId)
        {
            _microsoftConnectionManager = microsoftConnectionManager;
            _dialogManager = dialogManager;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            ParentId = parentId;
            LoadUsers();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Sets backing fields directly, so no change notifications are raised, then unsubscribes
        /// and runs the dispose path with disposing false.
        /// </summary>
        ~MicrosoftUserDropdownViewModel()
        {
            _allMicrosoftConnections = null;
            microsoftConnections = null;
            UserSelected -= (s, e) => { };
            _eventAggregator.Unsubscribe(this);
            _microsoftConnectionManager = null;
            Dispose(false);
        }
        #endregion

        #region Methods
        void LoadUsers()
        {
            MicrosoftConnections = new BindableCollection<MicrosoftConnection>();
            var newUser = new MicrosoftConnection();
            // The blank entry goes in first, so the sorted saved users follow it.
            MicrosoftConnections.Insert(0, newUser);
            var savedConnections = _microsoftConnectionManager.GetAllMicrosoftConnection();
            _allMicrosoftConnections = new List<MicrosoftConnection>();
            _allMicrosoftConnections.AddRange(savedConnections.OrderBy(s => s.DisplayableId));
            MicrosoftConnections.AddRange(savedConnections.OrderBy(s => s.DisplayableId));
        }

        void AddNewUser()
        {
            // Unlike the Alfresco flow, no search text is sent; the message carries only ParentId.
            this._eventAggregator.PublishOnUIThread(new AddMicrosoftUserMessage() { ViewModelId = this.ParentId });
            //Clear the Search Text
            SearchText = null;
        }

        public void ClearConnection()
        {
            this.MicrosoftConnection = null;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Resets IsNew on the given connection and rebuilds the list.
        /// </summary>
        public void Handle(MicrosoftConnection message)
        {
            message.IsNew = false;
            LoadUsers();
        }
        public void Handle(AutoConnectMicrosoftConnectionMessage message)
        {
            LoadUsers();
            // The list is rebuilt for every message, but only a message addressed to this ParentId
            // changes the selection.
            if (message != null && message.ViewModelId == ParentId)
            {
                // Goes through the setter, so UserSelected fires for a new item, and an unknown Id
                // clears the selection.
                MicrosoftConnection = this.MicrosoftConnections.FirstOrDefault(s => s.Id == message.MicrosoftConnection.Id);
            }
        }
        #endregion
    }
}

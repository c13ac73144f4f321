using System;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Base of the explorers a screen shows on one of its sides (SharePoint site items and
    /// workflows, the file system, cloud drives, Alfresco, a database server): the screen that
    /// owns it (ParentViewModelId), the side it stands on, the run's factory and configuration,
    /// and the busy, error and search state every explorer shows.
    /// </summary>
    public abstract class ExplorerViewBase : Screen, IDragSource
    {
        private bool isBusy;
        private bool hasErrors;
        private string searchText;

        protected ExplorerViewBase()
        {
            ViewModelId = Guid.NewGuid();
        }

        protected ExplorerViewBase(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ExplorerPosition position, Guid parentViewModelId)
            : this()
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            EventAggregator = eventAggregator;
            Position = position;
            ParentViewModelId = parentViewModelId;
        }

        protected ExplorerViewBase(IEventAggregator eventAggregator, ExplorerPosition position, Guid parentViewModelId, MigrationConfigPackage migrationConfig)
            : this()
        {
            EventAggregator = eventAggregator;
            Position = position;
            ParentViewModelId = parentViewModelId;
            MigrationConfig = migrationConfig;
        }

        /// <summary>Identifies this explorer in the dialogs and messages it starts.</summary>
        public Guid ViewModelId { get; }

        /// <summary>The screen that shows this explorer; messages for another screen are not this explorer's.</summary>
        public Guid ParentViewModelId { get; set; }

        public ExplorerPosition Position { get; set; }

        protected IEventAggregator EventAggregator { get; set; }

        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }

        public MigrationConfigPackage MigrationConfig { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool HasErrors
        {
            get => hasErrors;
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        private bool hasItems;
        private bool isSearchEnabled = true;
        private string noItemsText;

        /// <summary>Whether the explorer has items to show; when not, it shows NoItemsText.</summary>
        public bool HasItems
        {
            get => hasItems;
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

        /// <summary>What the explorer says in place of an empty list (nothing found, or the error that stopped the load).</summary>
        public string NoItemsText
        {
            get => noItemsText;
            set
            {
                noItemsText = value;
                NotifyOfPropertyChange(() => NoItemsText);
            }
        }

        public bool IsSearchEnabled
        {
            get => isSearchEnabled;
            set
            {
                isSearchEnabled = value;
                NotifyOfPropertyChange(() => IsSearchEnabled);
            }
        }

        /// <summary>The text the explorer's search box holds; Search filters the items by it.</summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        private bool isDragSource;
        private string currentWebUrl;

        /// <summary>Whether a drag started in this explorer: an explorer never takes a drop of its own drag.</summary>
        public bool IsDragSource
        {
            get => isDragSource;
            set
            {
                isDragSource = value;
                NotifyOfPropertyChange(() => IsDragSource);
            }
        }

        /// <summary>A drag starts from the explorer's list (its view names the explorer as DragHandler): its own drops are refused until it ends.</summary>
        public virtual void StartDrag(IDragInfo dragInfo)
        {
            IsDragSource = true;
        }

        public virtual void Dropped(IDropInfo dropInfo)
        {
            IsDragSource = false;
        }

        public virtual void DragCancelled()
        {
            IsDragSource = false;
        }

        /// <summary>Shows the explorer's confirmations and error details.</summary>
        protected IMetroDialogManager DialogManager { get; set; }

        /// <summary>Gives the explorer's connection the cookies of its sign-in.</summary>
        protected ConnectionCookieHelper CookieHelper { get; set; }

        /// <summary>The address of the web the explorer shows, ending with '/', so site pages can be joined to it.</summary>
        public string CurrentWebUrl
        {
            get => currentWebUrl;
            set
            {
                currentWebUrl = value;
                NotifyOfPropertyChange(() => CurrentWebUrl);
            }
        }

        /// <summary>
        /// The connection with the cookies of its sign-in. When they cannot be had, HasErrors is set
        /// and the connection comes back as it was, so the explorer shows the error in place of its items.
        /// </summary>
        protected async Task<Connection> GetConnectionCookies(Connection connection)
        {
            try
            {
                CookieHelper = CookieHelper ?? new ConnectionCookieHelper(MigrationBaseFactory);
                return await CookieHelper.GetConnectionCookies(connection);
            }
            catch (Exception e)
            {
                MigrationConfig?.Logger?.LogException(e, "");
                HasErrors = true;
                return connection;
            }
        }

        private string webId;

        /// <summary>The id of the explorer's web, which the migration names its source and target webs by.</summary>
        public string WebId
        {
            get => webId;
            set
            {
                webId = value;
                NotifyOfPropertyChange(() => WebId);
            }
        }

        /// <summary>Takes the web the connection points at as the explorer's current web (CurrentWebUrl); an explorer that
        /// names its web by id reads that too (ReadWebId).</summary>
        protected virtual Task GetCurrentWeb(Connection connection)
        {
            var url = connection?.SiteUrl;
            CurrentWebUrl = string.IsNullOrEmpty(url) ? null : url.TrimEnd('/') + "/";
            return Task.CompletedTask;
        }

        /// <summary>Reads the id of the data provider's web into WebId; null when the web can't be read (the error logged).</summary>
        protected void ReadWebId(Services.Contracts.ISPDataProvider dataProvider)
        {
            try
            {
                WebId = dataProvider.GetWeb()?.Id;
            }
            catch (Exception e)
            {
                MigrationConfig?.Logger?.LogException(e, "");
                WebId = null;
            }
        }

        private string activeParent;
        private string errorMsg;
        private CloudView selectedView;

        /// <summary>The path of the folder a cloud or repository explorer shows ("/" at its top).</summary>
        public string ActiveParent
        {
            get => activeParent;
            set
            {
                activeParent = value;
                NotifyOfPropertyChange(() => ActiveParent);
            }
        }

        /// <summary>The error the explorer shows in place of its items (with HasErrors).</summary>
        public string ErrorMsg
        {
            get => errorMsg;
            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }

        /// <summary>Which of a cloud account's items the explorer shows (all, owned, shared ...).</summary>
        public CloudView SelectedView
        {
            get => selectedView;
            set
            {
                selectedView = value;
                NotifyOfPropertyChange(() => SelectedView);
            }
        }

        private string busyMessage;

        /// <summary>What the busy indicator says while the explorer works (deleting items ...).</summary>
        public string BusyMessage
        {
            get => busyMessage;
            set
            {
                busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        /// <summary>Shows or hides the busy indicator; a hidden one says nothing.</summary>
        protected void ShowHideBusy(bool isBusy)
        {
            IsBusy = isBusy;
            if (!isBusy)
                BusyMessage = string.Empty;
        }

        /// <summary>Whether a path is the top of the explorer: empty or "/".</summary>
        protected bool IsRootPath(string path)
        {
            return string.IsNullOrEmpty(path) || path == "/";
        }

        /// <summary>Filters the explorer's items by SearchText; an explorer without a search shows them all.</summary>
        public virtual void Search()
        {
        }
    }
}

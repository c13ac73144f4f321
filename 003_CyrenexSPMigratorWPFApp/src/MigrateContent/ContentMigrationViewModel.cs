/*
 * Runs one site-content migration tab. The user picks a source and a target connection, browses
 * each site in a resource explorer, opens a list on each side to replace that explorer with a
 * list-item pane, and then copies, pre-checks, post-checks or inventories the selected source
 * rows. Each run fills the shared MigrationConfig, queues a report to get its Id, and starts a
 * listener task in BlockingCollectionHandle. A migrator from MigrationBaseFactory then does the
 * work, and the collection is closed so the listener can drain before the report is saved as
 * Complete. The SaveQueued* overrides write the rows that reach them to the history manager and
 * add their statuses to the report counters. Aggregator messages switch panes, open item panes,
 * filter the target explorer and start an automatic post-check, and the Can* properties are raised
 * again whenever an explorer changes.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ItemMigrationDialog;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using Cyrenex.SPMigrator.SKModels.Inventory;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Each Handle method first compares the message's ViewModelId with this tab's, so several open
    /// tabs can share one EventAggregator and react only to their own messages. The constructor
    /// subscribes the tab, and DraggedMessage is handled through a base-class override further
    /// down.
    /// </summary>
    public class ContentMigrationViewModel : MigrationBaseScreen,
        IHandle<SwitchToResourceExplorerMessage>, IHandle<FetchListItemsMessage>,
        IHandle<CloseDialogMessage>, IHandle<ResourceExplorerNodeTypeMessage> ,IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Each side has two explorers: the resource explorer shows the site tree, and the
        /// list-item explorer is created once a list is opened there. The matching Visibility field
        /// is Collapsed while the item pane is showing instead of the tree.
        /// </summary>
        private ResourceExplorerViewModel sourceExplorer;
        private ResourceExplorerViewModel targetExplorer;
        private ListItemExplorerViewModel sourceItemsExplorer;
        private ListItemExplorerViewModel targetItemsExplorer;
        private Visibility sourceExplorerVisibility;
        private Visibility targetExplorerVisibility;
        private Connection sourceConnection;
        private Connection targetConnection;
        private bool isMigrationInProgress;

        #region UI Properties
        /// <summary>
        /// Raises CanShowTemplateMenu as well, because that getter reads both resource explorers
        /// and recomputes CanSwapConnections from them.
        /// </summary>
        public ResourceExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        public ResourceExplorerViewModel TargetExplorer
        {
            get { return targetExplorer; }
            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        /// <summary>
        /// Also raises CanStartInventory, because an inventory needs only the source item pane. The
        /// target setter below has no such extra notification.
        /// </summary>
        public ListItemExplorerViewModel SourceItemsExplorer
        {
            get { return sourceItemsExplorer; }
            set
            {
                sourceItemsExplorer = value;
                NotifyOfPropertyChange(() => SourceItemsExplorer);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return targetItemsExplorer; }
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        /// <summary>
        /// CanCopy and CanStartInventory both require this to be Collapsed, that is, the source
        /// item pane must be open. Changing it therefore raises both.
        /// </summary>
        public Visibility SourceExplorerVisibility
        {
            get { return sourceExplorerVisibility; }
            set
            {
                sourceExplorerVisibility = value;
                NotifyOfPropertyChange(() => SourceExplorerVisibility);
                NotifyOfPropertyChange(() => CanCopy);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        /// <summary>
        /// Only CanCopy depends on the target pane's visibility, since an inventory never looks at
        /// the target side.
        /// </summary>
        public Visibility TargetExplorerVisibility
        {
            get { return targetExplorerVisibility; }
            set
            {
                targetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanCopy);
            }
        }
        /// <summary>
        /// Filled by ProceedPreMigration from the pre-check dialog's result.
        /// StartPostCheckMigration overrides two dependency locations on it and then copies it into
        /// MigrationConfig.
        /// </summary>
        private PreCheckConfiguration _preCheckConfiguration { get; set; }

        #endregion UI Properties

        /// <summary>
        /// A null connection, or one still marked IsNew, is ignored, and the current explorer
        /// stays. Otherwise a new source explorer is built. Its child loader lambda reads the
        /// sourceConnection field each time it runs, so it uses whatever connection the field holds
        /// at load time.
        /// </summary>
        public Connection SourceConnection
        {
            get { return sourceConnection; }
            set
            {
                if (value is not null && !value.IsNew)
                {
                    sourceConnection = value;
                    SourceExplorer = new ResourceExplorerViewModel(
                       MigrationBaseFactory, sourceResource => ResourceExplorerBase.LoadChildren(sourceResource, sourceConnection, true), $"{SourceConnection.SiteUrl}", EventAggregator,
                       SourceConnection, ResourceExplorerType.SpeedMigrator, ExplorerPosition.SourceExplorer, ViewModelId);
                    SourceExplorer.PropertyChanged += SourceExplorer_PropertyChanged;
                    NotifyOfPropertyChange(() => SourceConnection);
                    NotifyOfPropertyChange(() => DisplayName);
                    NotifyOfPropertyChange(() => CanStartInventory);
                }
            }
        }

        /// <summary>
        /// Applies the same null and IsNew filter as the source setter and builds a
        /// destination-positioned explorer. Of the tab's own properties, only DisplayName is raised
        /// here.
        /// </summary>
        public Connection TargetConnection
        {
            get { return targetConnection; }
            set
            {
                if (value is not null && !value.IsNew)
                {
                    targetConnection = value;
                    TargetExplorer = new ResourceExplorerViewModel(
                        MigrationBaseFactory, destResource => ResourceExplorerBase.LoadChildren(destResource, targetConnection, true), $"{targetConnection.SiteUrl}", EventAggregator,
                        targetConnection, ResourceExplorerType.SpeedMigrator, ExplorerPosition.DestinationExplorer, ViewModelId);
                    TargetExplorer.PropertyChanged += TargetExplorer_PropertyChanged;

                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }
        #region Properties

        /// <summary>
        /// Falls back to the Constant.Source and Constant.Target placeholders when a side has no
        /// connection. For example, sites "HR" and "Finance" give the header "HR - Finance". Every
        /// read also rewrites TabToolTip, so the tooltip follows the header.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var sourceSiteName = SourceConnection is null ? Constant.Source : SourceConnection.SiteName;
                var destinationSiteName = TargetConnection is null ? Constant.Target : TargetConnection.SiteName;
                var header = $"{sourceSiteName} - {destinationSiteName}";
                TabToolTip = $"{SKConstant.SiteContentMigration}\r\n{header}";
                return header;
            }
        }
        /// <summary>
        /// Raises CanShowTemplateMenu as well, because that getter requires no migration to be in
        /// progress.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get { return isMigrationInProgress; }
            set 
            {
                isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }
        /// <summary>
        /// Set only when the property template dialog in Copy returns Ok. StartItemMigration,
        /// StartPreMigrationCheckForItems and CancelIfRequested read its members directly, so Copy
        /// must have completed before those run. GenerateReport and PostCheck allow it to be null.
        /// </summary>
        private ContentMigrationTemplateMessage CMTemplateMessage { get; set; }
        /// <summary>
        /// Built by PrepareContentMigrationInputPackage from the current connections and open
        /// lists. It is cleared in ReleaseMigrationResources.
        /// </summary>
        private ContentMigrationInputPackage contentMigrationInputPackage { get; set; }

        /// <summary>
        /// Whether the swap control is shown at all. It is set true in the constructor, and the
        /// Handle methods set it again so that it is true only while both connection dropdowns are
        /// enabled, that is, while neither side has an item pane open.
        /// </summary>
        private bool canShowSwapOption;

        public bool CanShowSwapOption
        {
            get { return canShowSwapOption; }
            set
            {
                canShowSwapOption = value;
                NotifyOfPropertyChange(() => CanShowSwapOption);
            }
        }

        /// <summary>
        /// Whether the swap control is enabled. The only code that assigns it is the
        /// CanShowTemplateMenu getter, so it changes whenever that property is read.
        /// </summary>
        private bool canSwapConnections;

        public bool CanSwapConnections
        {
            get { return canSwapConnections; }
            set
            {
                canSwapConnections = value;
                NotifyOfPropertyChange(() => CanSwapConnections);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Both resource explorers start visible, and the module is set on the tab and on the
        /// shared config. The constructor then builds the two connection dropdowns and hooks their
        /// ConnectionSelected events, which ReleaseResources unhooks.
        /// </summary>
        public ContentMigrationViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager,
            IMigrationHistoryManager historyManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, historyManager, eventAggregator, resourceExplorerBase)
        {
            EventAggregator.Subscribe(this);
            TargetExplorerVisibility = SourceExplorerVisibility = Visibility.Visible;
            // The chained assignment gives the same ContentMigration value to the tab's
            // MigrationModule and to MigrationConfig.MigrationModule.
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.ContentMigration;

            //Source Connection Setting
            SourceConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.SourceConnections, EventAggregator, ViewModelId);
            SourceConnectionExplorer.ConnectionSelected += SourceConnectionSelected;

            //Target Connection Setting
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.DestinationConnections, EventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
            CanShowSwapOption = true;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Releases resources after closing the TAB
        /// </summary>
        protected override void ReleaseResources()
        {
            // Each explorer's collections are cleared and its PropertyChanged handler is detached
            // before the explorer is dropped, so a late change in the explorer no longer calls
            // back into this closed tab.
            if (SourceExplorer != null)
            {
                SourceExplorer.RawResources = null;
                SourceExplorer.Resources = null;
                SourceExplorer.PropertyChanged -= SourceExplorer_PropertyChanged;
            }
            if (TargetExplorer != null)
            {
                TargetExplorer.RawResources = null;
                TargetExplorer.Resources = null;
                TargetExplorer.PropertyChanged -= TargetExplorer_PropertyChanged;
            }
            // These null assignments go through the setters and raise their notifications. The
            // CanShowTemplateMenu getter tolerates this because it checks both explorers and both
            // item panes for null first.
            SourceExplorer = TargetExplorer = null;
            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = null;
                TargetItemsExplorer.BindedItems = null;
                TargetItemsExplorer.PropertyChanged -= TargetItemsExplorerEventReciever;
            }
            if (SourceItemsExplorer != null)
            {
                SourceItemsExplorer.RawItems = null;
                SourceItemsExplorer.BindedItems = null;
                SourceItemsExplorer.PropertyChanged -= SourceItemsExplorerEventReciever;
            }
            SourceItemsExplorer = TargetItemsExplorer = null;

            if (SourceConnectionExplorer is not null)
                SourceConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
            if (TargetConnectionExplorer is not null)
                TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
            // The base cleanup runs last, after every handler this class added has been detached.
            base.ReleaseResources();
        }

        /// <summary>
        /// Clearing the cached mappings makes the next run load them again through
        /// GetSavedPeopleOrGroupMappings and GetSavedPermissionLevelMappings.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            PeopleOrGroupMappings = null;
            PermisssionLevelMappings = null;
            contentMigrationInputPackage = null;
            base.ReleaseMigrationResources();
        }
        /// <summary>
        /// Swaps only when both dropdowns hold a connection and the source is not Microsoft 365,
        /// the same condition CanSwapConnections uses. The source connection is held in
        /// tempConnection so the target's connection can be moved in first. IsBusy is reset in
        /// finally even if a Clone call throws.
        /// </summary>
        public void SwapConnections()
        {
            if (!(SourceConnectionExplorer.Connection is null) && !(TargetConnectionExplorer.Connection is null) &&
                SourceConnectionExplorer.Connection.SPVersion != SharePointVersion.Microsoft365)
            {
                try
                {
                    IsBusy = true;
                    var tempConnection = SourceConnectionExplorer.Connection;
                    SourceConnectionExplorer.Connection = TargetConnectionExplorer.Connection.Clone();
                    TargetConnectionExplorer.Connection = tempConnection.Clone();
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Any property change on a resource explorer, such as IsBusy flipping during a load, makes
        /// the view read CanShowTemplateMenu again, and that read also refreshes
        /// CanSwapConnections.
        /// </summary>
        private void SourceExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        private void TargetExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        /// <summary>
        /// Ignored while a migration is in progress or when the dropdown has no connection. The
        /// chained assignment gives the same clone to the tab and to MigrationConfig. People
        /// mappings are dropped because saved mappings are keyed by both root site URLs, as shown
        /// in GetSavedPeopleOrGroupMappings.
        /// </summary>
        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus != MigrationStatus.InProgress && TargetConnectionExplorer.Connection is not null)
            {
                ResetConnectionFormDigest();
                RequestForByPassFormDigest();
                MigrationConfig.DestinationConnection = TargetConnection = TargetConnectionExplorer.Connection.Clone();
                PeopleOrGroupMappings = null;
            }
        }

        /// <summary>
        /// Follows the same guards and steps as the target handler.
        /// MigrationConfig.SourceConnection is then read back from the property, which returns
        /// whatever the setter kept.
        /// </summary>
        private void SourceConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus != MigrationStatus.InProgress && SourceConnectionExplorer.Connection is not null)
            {
                ResetConnectionFormDigest();
                RequestForByPassFormDigest();
                SourceConnection = SourceConnectionExplorer.Connection.Clone();
                MigrationConfig.SourceConnection = SourceConnection;
                PeopleOrGroupMappings = null;
            }
        }
        /// <summary>
        /// Takes a snapshot of both connections and both open lists. Both item panes must exist,
        /// because their CurrentList is read. Copy uses it, and so does PrepareConfigForMigration
        /// for post-checks.
        /// </summary>
        private void PrepareContentMigrationInputPackage()
        {
            contentMigrationInputPackage = new ContentMigrationInputPackage()
            {
                SourceConnetion = SourceConnection,
                TargetConnection = TargetConnection,
                SourceList = SourceItemsExplorer.CurrentList,
                TargetList = TargetItemsExplorer.CurrentList
            };
        }

        /// <summary>
        /// A copy needs both item panes showing and no migration running. Both lists must have the
        /// same NodeType (a document library can only go to a document library), at least one
        /// source row must be selected, and neither pane may be busy or report errors. The drag
        /// handler at the end uses the same gate.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                return SourceExplorerVisibility == Visibility.Collapsed && TargetExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress &&
                    SourceItemsExplorer.CurrentList.NodeType == TargetItemsExplorer.CurrentList.NodeType && SourceItemsExplorer.SelectedResources.Count > 0
                    && !SourceItemsExplorer.IsBusy && !TargetItemsExplorer.IsBusy && !SourceItemsExplorer.HasErrors && !TargetItemsExplorer.HasErrors;
            }
        }

        /// <summary>
        /// Depends only on the source pane. If SourceItemsExplorer is null, the null-conditional
        /// chain gives a null count, and null &gt; 0 is false, so the result is false without a
        /// dereference.
        /// </summary>
        public bool CanStartInventory
        {
            get
            {
                return SourceExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress &&
                SourceItemsExplorer?.SelectedResources?.Count > 0 && !SourceItemsExplorer.IsBusy && !SourceItemsExplorer.HasErrors;
            }
        }

        /// <summary>
        /// Builds one content object for each side from its connection and explorer site URL, then
        /// shows the map-options dialog modally. The dialog's result is discarded.
        /// </summary>
        public async void ShowTemplateMenu()
        {
            if (!IsMigrationInProgress)
            {
                var mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator, SPContentFactory(SourceConnection, SourceExplorer.SiteUrl, MigrationBaseFactory),
                    SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory), MigrationBaseFactory);


                _ = await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
        }

        /// <summary>
        /// The first statement is a side effect: each read recomputes CanSwapConnections. It needs
        /// both resource explorers idle and a non-Microsoft 365 source connection. The returned
        /// value needs both item panes open, idle and without errors, and no migration in progress.
        /// </summary>
        public bool CanShowTemplateMenu
        {
            get
            {
                CanSwapConnections = SourceExplorer is not null && TargetExplorer is not null && 
                    !SourceExplorer.IsBusy && !TargetExplorer.IsBusy && !(SourceConnectionExplorer.Connection is null) && 
                SourceConnectionExplorer.Connection.SPVersion != SharePointVersion.Microsoft365;
                return SourceItemsExplorer is not null && TargetItemsExplorer is not null &&
                !IsMigrationInProgress && !SourceItemsExplorer.IsBusy && !TargetItemsExplorer.IsBusy && !SourceItemsExplorer.HasErrors && !TargetItemsExplorer.HasErrors &&
                SourceExplorerVisibility == Visibility.Collapsed && TargetExplorerVisibility == Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Continues only when the low-disk-space check passes. isListOrLibraryInventory is true
        /// when every resource selected in the source tree is a list or a document library, and All
        /// also gives true for an empty selection. IsBusy covers only the options dialog and is
        /// cleared before the inventory itself runs.
        /// </summary>
        public async void ShowInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {

                    IsBusy = true;
                    var isListOrLibraryInventory = SourceExplorer.SelectedResources.All(s => s.Resource.NodeType == SharePointSiteObject.Lists || s.Resource.NodeType == SharePointSiteObject.DocumentLibraries);

                    var inventoryOptionsDialog = new InventoryOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationModule.ContentMigration,
                        MigrationConfig, TargetConnection, isListOrLibraryInventory);

                    var dialogResult = await DialogManager.ShowModalPopup(inventoryOptionsDialog, this);
                    IsBusy = false;
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        // An Ok result carries a StartInventoryMessage, and only its
                        // ImportCopyOptionsMessage is passed on.
                        var message = (StartInventoryMessage)dialogResult.Data;
                        await StartPreparingInventory(message.ImportCopyOptionsMessage);
                    }
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    MigrationConfig.Logger.LogException(ex);
                }
            }
        }
        /// <summary>
        /// Uses the same pane, list-type and selection checks as CanCopy, without the busy and
        /// error checks. IsAlreadyOpnedPopup stops a second dialog from opening while the first
        /// dialog, or the check it starts, is still running. ActionType is set to PostCheck before
        /// the dialog, so ProceedPreMigration takes its post-check branch.
        /// </summary>
        public async void PostCheck()
        {
            if(await CheckAndShowLowDiskSpaceWarningDialog())
            {
                if (SourceExplorerVisibility == Visibility.Collapsed && TargetExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress &&
                SourceItemsExplorer.CurrentList.NodeType == TargetItemsExplorer.CurrentList.NodeType && SourceItemsExplorer.SelectedResources.Count > 0 && !IsAlreadyOpnedPopup)
                {
                    IsAlreadyOpnedPopup = true;
                    ActionType = MigrationConfig.ActionType = ActionType.PostCheck;

                    var preItemMigrationDialog = new ItemMigrationDialogViewModel(EventAggregator, ViewModelId, ActionType);
                    // IsAutoPostMigration is set by Handle(StartPostCheckMigrationMessage) around
                    // its call to PostCheck. In that case the item-level permission check starts
                    // from the last copy template's IsUniquePermissions, or false if no template
                    // exists.
                    if (IsAutoPostMigration) preItemMigrationDialog.PreCheckConfiguration.CheckItemLvlPermissions = CMTemplateMessage?.IsUniquePermissions ?? false;
                     var dialogResult = await DialogManager.ShowModalPopup(preItemMigrationDialog, this);
                    if (dialogResult.Result == MetroDialogResult.Ok)
                        await ProceedPreMigration((PreCheckListCopyOptionsMessage)dialogResult.Data);

                    IsAlreadyOpnedPopup = false;
                }
            }

        }
        /// <summary>
        /// A result meant for another tab is ignored. A pre-check runs on the thread pool, and a
        /// post-check is awaited directly.
        /// </summary>
        private async Task ProceedPreMigration(PreCheckListCopyOptionsMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                _preCheckConfiguration = message.PreCheckConfiguration;
                if (ActionType == ActionType.Precheck)
                    await Task.Run(StartPreMigrationCheckForItems);
                else
                    await StartPostCheckMigration();
            }
        }

        /// <summary>
        /// The selected source rows must not be empty, because the "ID" column index is read from
        /// the first selected row's table; PostCheck checks this before opening its dialog. The
        /// dependency locations are fixed to Published and SitePages before the config is prepared,
        /// and then the configuration is attached to MigrationConfig.
        /// </summary>
        private async Task StartPostCheckMigration()
        {
            try
            {
                //Assume you are starting the transfer
                PrepareForMigration();
                _preCheckConfiguration.DependencyCopyLocation = DependencyCopyLocation.Published;
                _preCheckConfiguration.WebDependencyLocation = DependencyWebCopyLocation.SitePages;
                await PrepareConfigForMigration(ActionType);
                MigrationConfig.PreCheckConfiguration = _preCheckConfiguration;
                var srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                var destViewId = TargetItemsExplorer.ViewDetail.ViewId;
                var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                var listOfDestinationIds = new List<string>();
                if (TargetItemsExplorer.SelectedResources.Any())
                {
                    // The ID index is read from the target table, so its column position may
                    // differ from the source. When no target rows are selected, an empty list is
                    // passed.
                    var destIdColumnIndex = TargetItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                    listOfDestinationIds = TargetItemsExplorer.SelectedResources.Select(i => i.ItemArray[destIdColumnIndex].ToString()).ToList();
                }
                // The listener starts after the config and queued report exist and before the
                // post-migrator produces items. FinishAddItems then tells it that no more items
                // will come, and awaiting the handle makes sure every queued row is saved before
                // the status is set.
                BlockingCollectionHandle = Task.Run(StartListening);
                using (var skContentPostMigrator = MigrationBaseFactory.GetInstance<ISKContentPostMigrator>())
                {
                    await skContentPostMigrator
                        .StartPostMigrationCheckForContent(
                        SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList(), listOfDestinationIds,
                        SourceItemsExplorer.CurrentList, TargetItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl, TargetItemsExplorer.SiteUrl,
                        TargetItemsExplorer.CurrentList.NodeType, srcViewId, destViewId);
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationStatus = MigrationStatus.Completed;
            }

            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogInfoMessage("PostCheck: Operation cancelled by user '");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                // Reads the current webs that PrepareConfigForMigration set, and adds a no-warning
                // entry for list content to the report. After that, the report is saved as
                // Complete, completion is announced, the recent-sessions list is asked to refresh,
                // and the completion dialog is shown.
                using (var migrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                {
                    migrationHelper.AddNoWarningLogForMigrationReport(MigrationConfig.CurrentSourceWeb.SiteUrl,
                    MigrationConfig.CurrentDestinationWeb.SiteUrl, "List Contnent",
                    SharePointSiteObject.ListContent, ActionType.PostCheck);
                }
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete,
                    ControlType = SharePointSiteObject.ListItems,
                });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.PostCheck, false);
            }

        }
        /// <summary>
        /// isPreCheck picks Precheck or Copy, and Copy later reads ActionType to choose its button
        /// text. IsBusy and IsAlreadyOpnedPopup block a second start until finally clears them,
        /// even after a failure. FindPitFalls runs on the thread pool against the target list.
        /// </summary>
        public async void CheckNotifications(bool isPreCheck)
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                    if (!IsAlreadyOpnedPopup)
                    {
                        IsBusy = IsAlreadyOpnedPopup = true;

                        MigrationConfig.ActionType = ActionType = isPreCheck ? ActionType.Precheck : ActionType.Copy;
                        try
                        {
                        var skPitfall = await Task.Run(() =>
                        SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).FindPitFalls(TargetItemsExplorer.CurrentList.ID)
                        );

                        // If the target list has email notifications, event receivers or workflows
                        // enabled, the user must confirm the warning dialog before Copy runs. With
                        // no pitfalls found, or none detected, Copy runs straight away.
                        if (skPitfall is not null && (skPitfall.IsEmailNotificationEnabled || skPitfall.IsEventRecieverEnabled || skPitfall.IsWorkflowEnabled))
                        {

                            var emailNotificationDialog = new EmailNotificationDialogViewModel(skPitfall, ViewModelId);
                            var dialogResult = await DialogManager.ShowModalPopup(emailNotificationDialog, this);
                            if (dialogResult.Result == MetroDialogResult.Ok)
                                await Copy();
                        }
                        else
                            await Copy();

                        }
                        catch (Exception ex)
                        {
                            MigrationConfig.Logger.LogException(ex);
                        }
                        finally
                        {
                            IsBusy = IsAlreadyOpnedPopup = false;
                        }
                    }
            }

        }
        /// <summary>
        /// An inventory reads only the source side. It uses the SPInventoryItems collection and
        /// StartSPInventoryListening instead of FinishAddItems and StartListening.
        /// IsInventoryStatistics is true for the whole run and is cleared in finally.
        /// </summary>
        private async Task StartPreparingInventory(ImportCopyOptionsMessage importCopyOptionsMessage)
        {

            try
            {
                if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
                {
                    IsInventoryStatistics = true;
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType = ActionType.Inventory;
                    var srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                    var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                    // Makes sure the site URL ends with a slash, so "sites/hr" becomes "sites/hr/"
                    // and a URL that already ends with "/" is left unchanged. Copy and
                    // PrepareConfigForMigration build their webs the same way.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : $"{SourceExplorer.SiteUrl}/", SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.ContentMigration);
                    // The inventory report's DestinationName is set to the chosen SharePoint
                    // version's name. The report is then queued so that it has an Id before any
                    // inventory row is saved against it.
                    MigrationConfig.Report.DestinationName = importCopyOptionsMessage.SPVersion.ToString();
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Queued
                    });

                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISPContentInventory>())
                    {
                        // The listener starts inside the using block, before
                        // StartInventoryOnContent. CompleteAdding runs after the migrator is
                        // disposed and lets the listener finish before the status is set.
                        BlockingCollectionHandle = Task.Run(StartSPInventoryListening);
                        var resource = SourceExplorer.SelectedResources.Select(r => r.Resource).ToList();
                        var urls = sourceItemsExplorer.SelectedResources.Select(r => r.ItemArray[3].ToString()).ToList();
                        await skMigrator.StartInventoryOnContent(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList(),
                            SourceItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl, sourceItemsExplorer.CurrentList.NodeType, srcViewId, importCopyOptionsMessage);
                    }
                    MigrationConfig.SPInventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
            }
            catch(OperationCanceledException)
            {
                // Each exit path closes SPInventoryItems and awaits the listener before logging
                // and setting the status.
                MigrationConfig.SPInventoryItems.CompleteAdding();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateLists: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.SPInventoryItems.CompleteAdding();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                IsInventoryStatistics = false;
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete
                });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, false);
            }
        }

        /// <summary>
        /// Builds the input package and both current webs, then loads the mappings. The first
        /// selected source row must exist, because the "ID" column index is read from its table; a
        /// failure anywhere is logged and not passed on. ShowTurboButton is true only for an Azure
        /// connection combined with an on-premises target.
        /// </summary>
        public async Task Copy()
        {
            try
            {
                PrepareContentMigrationInputPackage();

                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : $"{SourceExplorer.SiteUrl}/", SourceExplorer.SiteName, SourceExplorer.WebId);

                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : $"{TargetExplorer.SiteUrl}/", TargetExplorer.SiteName, TargetExplorer.WebId);


                // The ?? operator prefers mappings the tab already holds. The Get* methods also
                // store what they load in the fields, so later runs skip the store until the
                // fields are cleared.
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();
                MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                var propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory, EventAggregator, contentMigrationInputPackage,
                    ViewModelId, MigrationModule.ContentMigration)
                {
                    ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises ? true : false
                };
                if (ActionType == ActionType.Precheck)
                    propertyTemplateDialog.ButtonText = Constant.Continue;
                // The dialog gets the selected source item IDs, read from the "ID" column of each
                // row, together with the folder URLs and the source view, so it can show the
                // properties of exactly the rows being copied.
                propertyTemplateDialog.SrcListItemsId = SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList();
                propertyTemplateDialog.SrcFolderUrl = SourceItemsExplorer.SiteUrl;
                propertyTemplateDialog.DestFolderUrl = TargetItemsExplorer.SiteUrl;
                propertyTemplateDialog.SrcListViewId = SourceItemsExplorer.ViewDetail.ViewId;
                propertyTemplateDialog.ViewDetail = SourceItemsExplorer.ViewDetail;

                var dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    // An Ok result carries the template that later steps read through
                    // CMTemplateMessage. Cancel leaves the previous template in place and starts
                    // nothing.
                    CMTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                    await StartContentMigration();
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Asks for extra confirmation only when the template's silent-mode behaviour for existing
        /// items is CopyAndReplace and both panes have the same site URL. string.Equals compares
        /// ordinally and is case-sensitive. If the user declines, nothing runs.
        /// </summary>
        private async Task StartContentMigration()
        {
            if (CMTemplateMessage != null && CMTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.CopyAndReplace
                && SourceItemsExplorer.SiteUrl.Equals(TargetItemsExplorer.SiteUrl))
            {
                if (await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, Constant.CopyAndReplaceWarningMsg, Constant.ProceedAnyway,
                    DialogButtons.OkCancel, 140), this) == MetroDialogResult.Ok)
                    await StartMigration();
            }
            else
                await StartMigration();
        }

        /// <summary>
        /// Copy runs the item migration. Any other action type runs the item pre-check. Both run on
        /// the thread pool.
        /// </summary>
        private async Task StartMigration()
        {
            if (ActionType == ActionType.Copy)
                await Task.Run(StartItemMigration);
            else
                await Task.Run(StartPreMigrationCheckForItems);
        }

        /// <summary>
        /// The key joins the source root URL and the target root URL, each ending with a slash,
        /// with "::". For example, roots "a" and "b/" give "a/::b/". If nothing is saved, the
        /// result is null, and that null is also stored in the field.
        /// </summary>
        private List<SKPeopleOrGroupInfo> GetSavedPeopleOrGroupMappings()
        {
            UsersOrGroupsMappingMessage userOrGroupMappingInfo = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, $"{SourceConnection.RootSiteUrl}{(SourceConnection.RootSiteUrl.EndsWith("/") ? "" : "/")}::{TargetConnection.RootSiteUrl}{(TargetConnection.RootSiteUrl.EndsWith("/") ? "" : "/")}");
            var mappings = userOrGroupMappingInfo?.UserOrGroupMappings;
            PeopleOrGroupMappings = mappings;
            return mappings;
        }

        /// <summary>
        /// Needs CMTemplateMessage from Copy and at least one selected source row. ActionType is
        /// forced to Copy, because PrepareConfigForMigration uses it to pick the content report
        /// type.
        /// </summary>
        public async Task StartItemMigration()
        {
            var listOfDestinationIds = new List<string>();
            try
            {
                PrepareForMigration();
                ActionType = ActionType.Copy;
                var srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                var destViewId = TargetItemsExplorer.ViewDetail.ViewId;
                var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                foreach (DataRow message in TargetItemsExplorer.BindedItems.Rows)
                {
                    listOfDestinationIds.Add(message["ID"].ToString());
                }

                await PrepareConfigForMigration(ActionType);
                // These lines must follow PrepareConfigForMigration, because they replace the
                // people mappings it set. When the template does not ask for the default user or
                // group mappings, the migrator gets none.
                MigrationConfig.IsTurbo = CMTemplateMessage.IsTurboEnabled;
                MigrationConfig.PeopleOrGroupMappings = CMTemplateMessage.IsDefaultUserOrGroupMappings ? PeopleOrGroupMappings : null;
                BlockingCollectionHandle = Task.Run(StartListening);

                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKContentMigrator>())
                {
                    await skMigrator.StartContentMigration(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList(), CMTemplateMessage,
                        SourceItemsExplorer.CurrentList, TargetItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl, TargetItemsExplorer.SiteUrl, TargetItemsExplorer.CurrentList.NodeType, srcViewId);
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                // Unlike the other runs, which set Completed, the final status here comes from
                // SetMigrationStatusFromConfig.
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                // A cancelled copy marks the report Stopped. When the cancel came from the
                // silent-mode behaviour, CnvrtStartedToCancel also runs.
                MigrationConfig.Report.Status = MigrationConclusion.Stopped;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                // After the report is completed, the target pane is reloaded so the copied items
                // appear in it. CancelSource is disposed last, once nothing else in the run uses
                // it.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete,
                    ControlType = SharePointSiteObject.ListItems,
                });
                NotifyMigrationCompleted();
                await TargetItemsExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, true);
                CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Runs the store lookup on the thread pool. The key joins the two site URLs (not root
        /// URLs) with "::" and does not add trailing slashes, so site URLs "s" and "t" give "s::t".
        /// The loaded value, possibly null, is stored in the field.
        /// </summary>
        private async Task<List<SKPermission>> GetSavedPermissionLevelMappings()
        {
            return await Task.Run(() =>
            {
                PermissionLevelMappingMessage prmissionMappingInfo = MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(SKConstant.PermissionLevelPath, $"{SourceConnection.SiteUrl}::{TargetConnection.SiteUrl}");
                var mappings = prmissionMappingInfo?.PermissionMappings;
                PermisssionLevelMappings = mappings;
                return mappings;
            });
        }
        /// <summary>
        /// ActionType is set to Precheck before the config is prepared. This method needs
        /// CMTemplateMessage for its turbo flag, its mappings and the pre-migrator call, and at
        /// least one selected source row for the "ID" column index.
        /// </summary>
        public async Task StartPreMigrationCheckForItems()
        {
            try
            {
                ActionType = ActionType.Precheck;
                //Assume you are starting the transfer
                PrepareForMigration();
                await PrepareConfigForMigration(ActionType.Precheck);
                var srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                var listOfDestinationIds = new List<string>();

                foreach (DataRow message in TargetItemsExplorer.BindedItems.Rows)
                {
                    listOfDestinationIds.Add(Convert.ToString(message["ID"]));
                }
                MigrationConfig.IsTurbo = CMTemplateMessage.IsTurboEnabled;
                MigrationConfig.PeopleOrGroupMappings = CMTemplateMessage.IsDefaultUserOrGroupMappings ? PeopleOrGroupMappings : null;
                BlockingCollectionHandle = Task.Run(StartListening);
                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKListItemPreMigrator>())
                {
                    await skMigrator.StartPreMigrationCheckForContent(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList(),
                    SourceItemsExplorer.CurrentList, TargetItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl,
                    TargetItemsExplorer.SiteUrl, CMTemplateMessage, srcViewId);
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationStatus = MigrationStatus.Completed;
            }

            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogInfoMessage("StartPreMigrationCheckForItems: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete,
                    ControlType = SharePointSiteObject.ListItems,
                });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Precheck, false);
            }
        }

        /// <summary>
        /// Fills MigrationConfig for a run: connections, webs with trailing slashes, cleared
        /// template and site template mappings, and the cancellation source. It starts the report
        /// for the given action type and queues it so it has an Id. A failure is logged and not
        /// passed on, so the caller continues with whatever was set before it.
        /// </summary>
        private async Task PrepareConfigForMigration(ActionType actionType)
        {
            try
            {
                MigrationConfig.ActionType = actionType;
                MigrationConfig.SourceConnection = SourceConnection;
                MigrationConfig.DestinationConnection = TargetConnection;
                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : $"{SourceExplorer.SiteUrl}/", SourceExplorer.SiteName, SourceExplorer.WebId);
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : $"{TargetExplorer.SiteUrl}/", TargetExplorer.SiteName, TargetExplorer.WebId);
                MigrationConfig.Template = null;
                MigrationConfig.SiteTemplateMappings = null;
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                // Only Precheck, Copy and PostCheck start a report here. Any other action type
                // leaves MigrationConfig.Report as it was, and the inventory starts its own report
                // in StartPreparingInventory.
                switch (actionType)
                {
                    case ActionType.Precheck:
                        MigrationConfig.InitializeReport();
                        break;
                    case ActionType.Copy:
                        MigrationConfig.InitializeReport(MigrationSessionType.Content);
                        break;
                    case ActionType.PostCheck:
                        MigrationConfig.InitializeReport(MigrationSessionType.PostCheck);
                        break;
                }

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Queued,
                    ControlType = SharePointSiteObject.ListItems,
                });

                // For post-checks, no template dialog is shown. A property template view model is
                // created only to load the saved column and content type mappings into
                // MigrationConfig. The cast needs ContentTypeMapping to be a Dictionary, and if it
                // is not, the catch logs the InvalidCastException.
                if (actionType == ActionType.PostCheck)
                {
                    PrepareContentMigrationInputPackage();
                    MigrationConfig.ActionType = actionType;
                    var propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory,
                        EventAggregator, contentMigrationInputPackage, ViewModelId, MigrationModule.ContentMigration);
                    await propertyTemplateDialog.GetSavedColumnMappings();
                    await propertyTemplateDialog.GetSavedContentTypeMappings();
                    MigrationConfig.ContentTypeMappings = (Dictionary<SKContentTypeBase, SKContentTypeBase>)propertyTemplateDialog.ContentTypeMapping;
                    MigrationConfig.ColumnMappings = propertyTemplateDialog.ColumnMappings;

                }
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();
                MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                await SetRootSiteUrl();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// A Queued save stamps the module, this tab's ViewModelId as correlation id and the turbo
        /// flag (false without a template). It then saves the report and copies the new Id back
        /// into MigrationConfig.Report. Every other mode updates the report by that Id, so a queued
        /// save must come first. When disk space is low, the status becomes
        /// PartialCopyDueLowStorage.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.Queued)
                {
                    e.Report.Module = MigrationModule.ContentMigration;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = CMTemplateMessage != null ? CMTemplateMessage.IsTurboEnabled : false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    MigrationConfig.Report.Id = e.Report.Id;
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.PartialCopyDueLowStorage;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// A single item is stamped with the report's session id before it is saved. A batch is
        /// saved as it arrives. Any other save mode is skipped, and failures are logged and not
        /// passed on.
        /// </summary>
        protected override async Task SaveQueuedInventoryItem(InventoryItemSaveEventArgs<SPInventoryItem> e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    // Queued and Partial saves of inventory items are handled the same way.
                    // Complete saves of inventory items are ignored. The content inventory
                    // queues its rows as New.
                    case SaveMode.Queued:
                    case SaveMode.New:
                        if (e.Items is null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                            UpdateStatistics(e);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items);
                        }
                        break;
                    case SaveMode.Partial:
                        if (e.Items is null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                            UpdateStatistics(e);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Counts a single inventory row unless the run is a pre-check. Success, Warning and Error
        /// each raise their counter. Every row that gets past the pre-check test also raises
        /// ListItemsMigrated, whatever its status.
        /// </summary>
        private void UpdateStatistics(InventoryItemSaveEventArgs<SPInventoryItem> e)
        {
            if (ActionType == ActionType.Precheck) return;
            switch (e.Item.Status)
            {
                case ItemMigrationStatus.Success:
                    MigrationConfig.Report.Success += 1;
                    break;
                case ItemMigrationStatus.Warning:
                    MigrationConfig.Report.Warning += 1;
                    break;
                case ItemMigrationStatus.Error:
                    MigrationConfig.Report.Error += 1;
                    break;
            }
            ListItemsMigrated += 1;
            UpdateUI();
        }

        /// <summary>
        /// Unlike the single-row version, this adds counts without checking the action type and
        /// leaves ListItemsMigrated alone. For example, 3 Success, 1 Warning and 1
        /// InventoryCompleted add 3 successes, 1 warning and no error.
        /// </summary>
        private void UpdateStatistics(List<SPInventoryItem> items)
        {
            var success = items.Count(i => i.Status == ItemMigrationStatus.Success);
            var warning = items.Count(i => i.Status == ItemMigrationStatus.Warning);
            var error = items.Count(i => i.Status == ItemMigrationStatus.Error);

            MigrationConfig.Report.Success += success;
            MigrationConfig.Report.Warning += warning;
            MigrationConfig.Report.Error += error;

            UpdateUI();
        }

        /// <summary>
        /// Inserted rows are counted at once only during pre-checks and post-checks, and a batch is
        /// also counted when it holds FileFormatters rows. During a copy, the later Append or
        /// Complete update counts the row, so it is not counted twice. UpdateUI runs in finally,
        /// even after a failed save.
        /// </summary>
        protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    // The content migrator and its checks send a row first as INSERT, and the
                    // copy sends its final state as Append.
                    case SaveMode.Queued:
                    case SaveMode.INSERT:
                        if (e.Items is null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            if (ActionType == ActionType.Precheck || ActionType == ActionType.PostCheck)
                                UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            if (ActionType == ActionType.Precheck || ActionType == ActionType.PostCheck || e.Items.Any(i => i.SPObject == SharePointSiteObject.FileFormatters))
                                UpdateStatistics(e.Items, false);
                        }
                        break;
                    case SaveMode.Complete:
                    // Complete and Append update rows that already exist, matched by ItemId, and
                    // count them through the full per-item path.
                    case SaveMode.Append:
                        if (e.Items is null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items, true);
                        }
                        break;
                    // Partial saves store the rows as new and count them in full.
                    case SaveMode.Partial:
                        if (e.Items is null)
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items, true);
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Progress rises only for the six item kinds named here, once their status is final and
        /// CanIncrementProgressBar allows it. The report counters change only for the object types
        /// listed in the switch, and all others are skipped.
        /// </summary>
        private void UpdateStatistics(TransferredItem item)
        {
            if ((item.SPObject == SharePointSiteObject.ListItems || item.SPObject == SharePointSiteObject.PageContentsItems ||
                item.SPObject == SharePointSiteObject.DocumentItems || item.SPObject == SharePointSiteObject.FileItems ||
                item.SPObject == SharePointSiteObject.ListItem || item.SPObject == SharePointSiteObject.File)
                && item.Status != ItemMigrationStatus.InProgress && item.CanIncrementProgressBar)
                ListItemsMigrated += 1;
            // A row in its final state counts as processed (the completion dialog shows it).
            if (item.Status != ItemMigrationStatus.InProgress)
                MigrationConfig.Report.ItemsProcessed++;
            switch (item.SPObject)
            {
                case SharePointSiteObject.ListContent:
                case SharePointSiteObject.ListItems:
                // The content migrator's and its checks' rows: plain items and files (folders are Folders).
                case SharePointSiteObject.ListItem:
                case SharePointSiteObject.File:
                case SharePointSiteObject.DocumentItems:
                case SharePointSiteObject.FileItems:
                case SharePointSiteObject.FileVersions:
                case SharePointSiteObject.UserInfoItems:
                case SharePointSiteObject.TaxonomyItems:
                case SharePointSiteObject.FolderPermissions:
                case SharePointSiteObject.ListTemplates:
                case SharePointSiteObject.DocumentItemPermissions:
                case SharePointSiteObject.EmailSettings:
                case SharePointSiteObject.SandBoxFiles:
                case SharePointSiteObject.ListItemVersions:
                case SharePointSiteObject.FileFormatters:
                case SharePointSiteObject.ContentRollup:
                case SharePointSiteObject.Folders:
                case SharePointSiteObject.InventoryListTemplates:
                case SharePointSiteObject.ListItemPermissions:
                case SharePointSiteObject.PageContentsItems:
                case SharePointSiteObject.ListItemAttachments:
                case SharePointSiteObject.PageVersions:
                case SharePointSiteObject.PagePermissions:
                case SharePointSiteObject.LookupItems:
                case SharePointSiteObject.InventoryListItems:
                case SharePointSiteObject.InventoryDocumentItems:
                case SharePointSiteObject.InventoryFileItems:
                case SharePointSiteObject.InventoryPageItems:
                    switch (item.Status)
                    {
                        case ItemMigrationStatus.Success:
                            MigrationConfig.Report.Success += 1;
                            // Size is in bytes and is added to the report in megabytes, so 3145728
                            // bytes adds 3.0. The raw byte count goes to UpdateDataConsumed.
                            MigrationConfig.Report.Size += item.Size / 1024.0 / 1024.0;
                            UpdateDataConsumed(item.Size);
                            break;
                        case ItemMigrationStatus.PartialCopySuccess:
                            MigrationConfig.Report.PartiallyCopied += 1;
                            MigrationConfig.Report.Size += item.Size / 1024.0 / 1024.0;
                            UpdateDataConsumed(item.Size);
                            break;
                        case ItemMigrationStatus.Warning:
                            MigrationConfig.Report.Warning += 1;
                            CancelIfRequested(ItemMigrationStatus.Warning);
                            break;
                        // An inventory-completed row counts as a success but adds no size and does
                        // not consume data.
                        case ItemMigrationStatus.InventoryCompleted:
                            MigrationConfig.Report.Success += 1;
                            break;
                        case ItemMigrationStatus.Error:
                            MigrationConfig.Report.Error += 1;
                            CancelIfRequested(ItemMigrationStatus.Error);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts only during a copy, and only once per run, because IsCancelledByBehaviour stays set
        /// after the first cancel. An Error checks ErrorBehaviour, and every other status checks
        /// WarningBehaviour. For example, an Error with ErrorBehaviour Cancel cancels the run's
        /// token, while a Warning with any WarningBehaviour other than Cancel does nothing.
        /// </summary>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            if(ActionType == ActionType.Copy && !IsCancelledByBehaviour)
            {
                var shouldCancel = status == ItemMigrationStatus.Error ? CMTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel :
                    CMTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;
                if(shouldCancel)
                {
                    CancelSource.Cancel();
                    IsCancellationInProgress = IsCancelledByBehaviour = true;
                }
            }
        }

        /// <summary>
        /// With isUpdate, each row goes through the full per-item path: progress, processed count,
        /// size, data consumed and cancel check. Without it, only the three counters are raised,
        /// and InventoryCompleted counts as Success.
        /// </summary>
        private void UpdateStatistics(List<TransferredItem> items, bool isUpdate)
        {
            if (isUpdate)
            {
                foreach (var item in items)
                    UpdateStatistics(item);
            }
            else
            {
                var success = items.Count(i => i.Status == ItemMigrationStatus.Success || i.Status == ItemMigrationStatus.InventoryCompleted);
                var warning = items.Count(i => i.Status == ItemMigrationStatus.Warning);
                var error = items.Count(i => i.Status == ItemMigrationStatus.Error);

                MigrationConfig.Report.Success += success;
                MigrationConfig.Report.Warning += warning;
                MigrationConfig.Report.Error += error;
            }
        }

        /// <summary>
        /// Brings back the resource tree on the named side and enables that side's connection
        /// dropdown again. The swap option reappears only when both dropdowns are enabled.
        /// </summary>
        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                if (message.ExplorerPosition == ExplorerPosition.SourceExplorer)
                {
                    SourceExplorerVisibility = Visibility.Visible;
                    IsSrcConnectionEnabled = true;
                }
                else
                {
                    TargetExplorerVisibility = Visibility.Visible;
                    IsDestConnectionEnabled = true;
                }
                CanShowSwapOption = IsSrcConnectionEnabled && IsDestConnectionEnabled;
            }
        }

        /// <summary>
        /// Creates an item pane for the opened list, using that side's explorer connection and the
        /// message's site URL. It then hides the tree and disables the connection dropdown, so the
        /// connection cannot change while a list is open.
        /// </summary>
        public void Handle(FetchListItemsMessage message)
        {
            if (message is not null && message.ViewModelId == ViewModelId)
            {
                if (message.ExplorerPosition == ExplorerPosition.SourceExplorer)
                {
                    SourceItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(SourceExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                        message.List, ExplorerPosition.SourceExplorer, ViewModelId);
                    SourceItemsExplorer.PropertyChanged += SourceItemsExplorerEventReciever;
                    SourceExplorerVisibility = Visibility.Collapsed;
                    IsSrcConnectionEnabled = false;
                }
                else
                {
                    TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                        message.List, ExplorerPosition.DestinationExplorer, ViewModelId);
                    TargetItemsExplorer.PropertyChanged += TargetItemsExplorerEventReciever;
                    TargetExplorerVisibility = Visibility.Collapsed;
                    IsDestConnectionEnabled = false;
                }
                CanShowSwapOption = IsSrcConnectionEnabled && IsDestConnectionEnabled;
            }
        }

        /// <summary>
        /// Any change in the source item pane, such as a new selection or IsBusy flipping, raises
        /// all three gates that read that pane.
        /// </summary>
        private void SourceItemsExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
            NotifyOfPropertyChange(() => CanStartInventory);
        }

        /// <summary>
        /// The target pane feeds only the copy and template-menu gates.
        /// </summary>
        private void TargetItemsExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        /// <summary>
        /// Cleans up after one of three dialog types. Closing the completion dialog also clears
        /// MigrationConfig.Report and the cancellation flag, so the next run starts without the
        /// previous report.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    // The add-connection dialog is unsubscribed from the aggregator before its
                    // reference is dropped, so it stops receiving messages.
                    AddConnectionDialogViewModel.EventAggregator.Unsubscribe(AddConnectionDialogViewModel);
                    AddConnectionDialogViewModel.EventAggregator = null;
                    AddConnectionDialogViewModel = null;
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                }
                else if(message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogViewModel = null;
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// When a node type is chosen, a filter for that type is published to this tab's
        /// destination explorer, but only after a target connection has been set.
        /// </summary>
        public void Handle(ResourceExplorerNodeTypeMessage message)
        {
            if (message is not null && message.ViewModelId == ViewModelId)
            {
                if (TargetConnection is not null)
                {
                    var rMessage = new ResourceExplorerFilteringMessage()
                    {
                        ExplorerPosition = ExplorerPosition.DestinationExplorer,
                        FilterByNodeType = message.NodeType,
                        ViewModelId = ViewModelId
                    };
                    EventAggregator.PublishOnBackgroundThread(rMessage);
                }
            }
        }
        public override void Handle(DraggedMessage message)
        {
            // A drag starts a copy, not a pre-check, and only when the copy button would be
            // enabled. The list item pane's drop names its rows SPListItem.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.SPListItem && CanCopy)
            {
                CheckNotifications(false);
            }
        }
        /// <summary>
        /// Repeats the completion-dialog teardown from Handle(CloseDialogMessage) so a post-check
        /// can start straight from the completed copy. IsAutoPostMigration is set only around the
        /// PostCheck call, where it presets the permission check.
        /// </summary>
        public void Handle(StartPostCheckMigrationMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                IsAutoPostMigration = true;
                PostCheck();
                IsAutoPostMigration = false;
            }
        }
        #endregion Methods
    }
}

/*
 * Runs a Dropbox-to-SharePoint import screen. It authenticates against Dropbox and shows a Dropbox
 * source pane, and it builds a SharePoint target pane from the chosen connection, then a list-item
 * pane once a target list is opened. ShowPropertyTemplateDialog and ShowInventoryOptions gather
 * options and call StartMigrate or StartPreparingInventory. Both walk the selected Dropbox items
 * recursively into ItemsHierarchy through GetFileFolderHierarchy and save a begin report. They
 * then hand the items to a migrator or inventory builder while a background listener drains a
 * blocking collection, and save an end report. MigrationConfig is shared with the Dropbox service
 * and with every run, and each event-aggregator handler acts only on messages carrying this
 * screen's ViewModelId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Cloud.DropBox;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Controls.DropboxExplorer;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.Helper.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public class ImportDropboxViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>, IHandle<BrowserVisibilityMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        #region Public Properties

        #region Public Properties : Reciever Properties

        private DropboxExplorerViewModel sourceExplorer;
        /// <summary>
        /// Both CanShowPropertyTemplateDialog and CanStartInventory read SourceExplorer, so the
        /// setter re-raises them so bound buttons re-evaluate when the explorer is created or
        /// cleared.
        /// </summary>
        public DropboxExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        private ResourceExplorerViewModel targetExplorer;
        public ResourceExplorerViewModel TargetExplorer
        {
            get { return targetExplorer; }
            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        /// <summary>
        /// Gets or sets Destination/Target connection info.
        /// </summary>
        private Connection targetConnection;
        /// <summary>
        /// The setter silently ignores null and IsNew connections, keeping the previous connection
        /// and TargetExplorer. A usable connection replaces the whole target explorer and re-raises
        /// DisplayName, which reads SiteName.
        /// </summary>
        public Connection TargetConnection
        {
            get { return targetConnection; }

            set
            {
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;

                    // The load lambda reads the targetConnection field each time it runs, so child
                    // loads use whichever connection the field holds at that moment.
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, value1 => ResourceExplorerBase.LoadChildren(value1, targetConnection, true), targetConnection.SiteUrl, EventAggregator, targetConnection, ResourceExplorerType.Computer, ExplorerPosition.Right, ViewModelId);
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }

        }

        /// <summary>
        /// Shows the items of the opened target list. It is created in
        /// Handle(FetchListItemsMessage) and set to null in
        /// Handle(SwitchToResourceExplorerMessage); its FolderUrl is the destination folder passed
        /// to the migrators.
        /// </summary>
        private ListItemExplorerViewModel targetItemsExplorer;
        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return targetItemsExplorer; }
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
            }
        }

        /// <summary>
        /// Gets or sets Target Explorer Visibility.
        /// </summary>
        private Visibility targetExplorerVisibility;
        /// <summary>
        /// Collapsed means the list-item pane is showing instead of sites and lists;
        /// CanShowPropertyTemplateDialog requires Collapsed.
        /// </summary>
        public Visibility TargetExplorerVisibility
        {
            get { return targetExplorerVisibility; }
            set
            {
                targetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        /// <summary>
        /// Options from the property template dialog, set only when that dialog closes with Ok;
        /// CancelIfRequested, CompareDate, StartMigrate and the begin report read them.
        /// </summary>
        private ContentMigrationTemplateMessage _cmTemplateMessage { get; set; }

        #endregion

        /// <summary>
        /// Raises the change only when the new Uri differs from the current one.
        /// </summary>
        public Uri SourceUrl
        {
            get { return sourceUrl; }
            set
            {
                if (sourceUrl != value)
                {
                    sourceUrl = value;
                    NotifyOfPropertyChange(() => SourceUrl);
                }
            }
        }

        private Uri sourceUrl;
        private List<SKCloudItemInfo> itemsHierarchy;

        /// <summary>
        /// A flat list built by GetFileFolderHierarchy in which each folder is added before its
        /// children; FilterItems rebuilds it with files first and their ancestor folders after.
        /// </summary>
        public List<SKCloudItemInfo> ItemsHierarchy
        {
            get { return itemsHierarchy; }
            set
            {
                itemsHierarchy = value;
                NotifyOfPropertyChange(() => ItemsHierarchy);
            }
        }

        /// <summary>
        /// Reading the name also updates TabToolTip as a side effect; a target site named Sales
        /// gives "Dropbox - Sales", and before any connection the Constant.Target text is used.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var targetName = TargetConnection == null ? Constant.Target : TargetConnection.SiteName;
                var displayName = $"Dropbox - {targetName}";
                TabToolTip = $"{SKConstant.DropboxToSharePoint}\r\n{displayName}";
                return displayName;
            }
        }

        private Visibility webBrowserVisibility;
        public Visibility WebBrowserVisibility
        {
            get { return webBrowserVisibility; }
            set
            {
                webBrowserVisibility = value;
                NotifyOfPropertyChange(() => WebBrowserVisibility);
            }
        }

        private Visibility dbExplorerVisibility;
        /// <summary>
        /// Set Visible once a Dropbox token is obtained; from then on
        /// Handle(BrowserVisibilityMessage) ignores every message.
        /// </summary>
        public Visibility DBExplorerVisibility
        {
            get { return dbExplorerVisibility; }
            set
            {
                dbExplorerVisibility = value;
                NotifyOfPropertyChange(() => DBExplorerVisibility);
            }
        }

        private bool isFetchingData;
        public bool IsFetchingData
        {
            get { return isFetchingData; }
            set
            {
                isFetchingData = value;
                NotifyOfPropertyChange(() => IsFetchingData);
            }
        }

        private bool isMigrtaionInProgress;
        /// <summary>
        /// Both command guards depend on this flag, so they are re-raised with it.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get { return isMigrtaionInProgress; }
            set
            {
                isMigrtaionInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        /// <summary>
        /// Copy options, set by either the property template dialog or the inventory dialog;
        /// GetFileFolderHierarchy reads its special-character and replacement settings.
        /// </summary>
        private ImportCopyOptionsMessage _importCopyOptionsMessage { get; set; }
        /// <summary>
        /// Token obtained in LoadSourceExplorer and passed to the migrators inside
        /// CloudStorageServices.
        /// </summary>
        private CloudToken _dropBoxToken { get; set; }
        private IDropboxService _dropBoxService { get; set; }

        private bool hasErrors;
        public bool HasErrors
        {
            get { return hasErrors; }
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        private string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }

        /// <summary>
        /// False until LoadSourceExplorer creates the source explorer, and otherwise needs at least
        /// one selected Dropbox item, an idle explorer and no run in progress.
        /// </summary>
        public bool CanStartInventory
        {
            get { return SourceExplorer != null && SourceExplorer.SelectedResourcesCount > 0 && !SourceExplorer.IsBusy && !IsMigrationInProgress; }
        }

        private string busyContent;

        public string BusyContent
        {
            get { return busyContent; }
            set
            {
                busyContent = value;
                NotifyOfPropertyChange(() => BusyContent);
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Subscribing registers every IHandle method on the aggregator. The Dropbox service is
        /// given the same MigrationConfig the screen fills before each run, and both Dropbox panes
        /// stay collapsed until LoadSourceExplorer succeeds.
        /// </summary>
        public ImportDropboxViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager, 
            IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager, IEventAggregator eventAggregator, IDropboxService dropBoxService)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            EventAggregator.Subscribe(this);
            _dropBoxService = dropBoxService;
            MigrationConfig.Notifier = this;
            _dropBoxService.MigrationConfig = MigrationConfig;
            SourceUrl = new Uri("about:blank");
            WebBrowserVisibility = DBExplorerVisibility = Visibility.Collapsed;
            TargetExplorerVisibility = Visibility.Visible;
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.Dropbox;
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.AzureDestination, eventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
        }

        /// <summary>
        /// Nulls the explorers' collections and detaches this screen's handlers from their events
        /// before the base release, so the explorers no longer hold references to this view model
        /// through those subscriptions.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (SourceExplorer != null)
            {
                SourceExplorer.Resources = null;
                SourceExplorer.PropertyChanged -= SourceExplorerEventReciever;
            }
            SourceExplorer = null;

            if (TargetExplorer != null)
            {
                TargetExplorer.RawResources = null;
                TargetExplorer.Resources = null;
            }
            TargetExplorer = null;

            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = TargetItemsExplorer.BindedItems = null;
                TargetItemsExplorer.PropertyChanged -= TargetItemsExplorer_PropertyChanged;
            }
            TargetItemsExplorer = null;

            if (TargetConnectionExplorer != null)
                TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;

            base.ReleaseResources();
        }

        /// <summary>
        /// Drops the per-run item list and dialog options before the base class releases its own
        /// migration resources.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            ItemsHierarchy = null;
            _importCopyOptionsMessage = null;
            ItemsHierarchy = null;
            _cmTemplateMessage = null;
            base.ReleaseMigrationResources();
        }

        /// <summary>
        /// Selection changes are ignored while a migration is running or when the dropdown has no
        /// connection.
        /// </summary>
        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus == MigrationStatus.InProgress || TargetConnectionExplorer.Connection == null)
            {
                return;
            }

            ResetConnectionFormDigest();
            // The same converted connection goes to both MigrationConfig and TargetConnection,
            // whose setter then rebuilds TargetExplorer unless the connection is new.
            MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
        }

        /// <summary>
        /// Begin saves a new report stamped with the Dropbox module, this screen's id and the turbo
        /// flag (false when no template options exist, as in inventory) and keeps it as
        /// CurrentMigrationSession. Any other mode updates the report by Id, first forcing
        /// InsufficientSpace when disk data is low. Exceptions are only logged, so a report failure
        /// never stops a run or its finally block.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.Begin)
                {
                    e.Report.Module = MigrationModule.Dropbox;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = _cmTemplateMessage != null ? _cmTemplateMessage.IsTurboEnabled : false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.InsufficientSpace;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);

                }

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Any source explorer property change, such as selection count or busy state, may change
        /// both guards.
        /// </summary>
        private void SourceExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            NotifyOfPropertyChange(() => CanStartInventory);
        }

        /// <summary>
        /// Items explorer changes such as IsBusy feed CanShowPropertyTemplateDialog.
        /// </summary>
        private void TargetItemsExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
        }
        #endregion

        #region Migration

        /// <summary>
        /// Checks whether the migration must be cancelled in case of Error/Warning behaviour.
        /// </summary>
        /// <param name="status">Status of the last operation performed</param>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            // A Failed status is checked against ErrorBehaviour and any other status against
            // WarningBehaviour. For example, Failed with ErrorBehaviour Terminate cancels the run
            // token once, and IsCancelledByBehaviour stops later calls from cancelling again.
            // _cmTemplateMessage is dereferenced here, so it must be set.
            if ((status == ItemMigrationStatus.Failed
                    ? _cmTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Terminate
                    : _cmTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Terminate)
                && !IsCancelledByBehaviour)
            {
                CancelSource.Cancel();
                IsCancelledByBehaviour = IsCancellationInProgress = true;
            }
        }
        #endregion
        bool _isWebBrowserCollapse { get; set; }
        /// <summary>
        /// As an async void handler it must catch everything itself. The busy text stays up while
        /// the token request awaits sign-in; success builds the source explorer and shows both
        /// panes, failure sets HasErrors and ErrorMsg, and either way BusyContent returns to the
        /// default wait text.
        /// </summary>
        public async void LoadSourceExplorer()
        {
            try
            {
                IsFetchingData = true;
                BusyContent = "Please complete your Dropbox authentication process by signing in the default browser";
                _dropBoxToken = await _dropBoxService.GetAccessToken(0, false);
                // DBExplorerVisibility becomes Visible before WebBrowserVisibility, so browser
                // visibility messages are already being ignored when the browser pane appears.
                DBExplorerVisibility = Visibility.Visible;
                SourceExplorer = new DropboxExplorerViewModel(_dropBoxService, EventAggregator, DialogManager, ViewModelId, MigrationConfig);

                SourceExplorer.PropertyChanged += SourceExplorerEventReciever;
                HasErrors = IsFetchingData = false;
                WebBrowserVisibility = Visibility.Visible;
                _isWebBrowserCollapse = false;
            }
            catch (Exception ex)
            {
                HasErrors = true;
                IsFetchingData = false;
                MigrationConfig.Logger.LogException(ex);
                ErrorMsg = ex.Message;
            }
            finally
            {
                BusyContent = "Please wait...";
            }
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, TargetItemsExplorer.IsBusy is read only after the
        /// target explorer is collapsed. Handle(FetchListItemsMessage) assigns the items explorer
        /// before collapsing it, which keeps that read from hitting null.
        /// </summary>
        public bool CanShowPropertyTemplateDialog => SourceExplorer != null && SourceExplorer.SelectedResourcesCount > 0 && TargetExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress && !TargetItemsExplorer.IsBusy;

        /// <summary>
        /// The disk space check comes first, and a false result skips everything. IsBusy stays true
        /// for the whole dialog and, on Ok, the entire awaited migration. A failed cast of the
        /// dialog data lands in the catch and is only logged.
        /// </summary>
        public async void ShowPropertyTemplateDialog(ActionType actionType = ActionType.Migrate)
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            { 
                try
                {
                    IsBusy = true;
                    ActionType = actionType;

                    ContentMigrationInputPackage inputPackage = new ContentMigrationInputPackage() 
                    {
                        TargetConnection = TargetConnection,
                        TargetList = TargetExplorer.SelectedResource.Resource,
                    };

                    MigrationConfig.ActionType = actionType;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? (TargetExplorer.SiteUrl) : (TargetExplorer.SiteUrl + "/"), TargetExplorer.SiteName, TargetExplorer.WebId);
                    var propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory, EventAggregator, inputPackage, ViewModelId, MigrationModule.Dropbox)
                    {
                        ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises,
                        ShowMapContentType = false,
                        DropBoxItems = SourceExplorer.SelectedResources,
                        DestFolderUrl = TargetItemsExplorer.FolderUrl,
                    };

                    var dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);

                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                        _importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
                        await StartMigrate();
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Only the copy options are kept from this dialog; _cmTemplateMessage is left untouched,
        /// and the inventory report records turbo as false when it is null.
        /// </summary>
        public async void ShowInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    IsBusy = true;
                    var propertyTemplateDialog = new InventoryOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationModule.Dropbox, MigrationConfig, TargetConnection, false);
                    var dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);

                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        var message = (StartInventoryMessage)dialogResult.Data;
                        _importCopyOptionsMessage = message.ImportCopyOptionsMessage;
                        await StartPreparingInventory();
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }            
        }

        /// <summary>
        /// ItemsHierarchy is reset before the try so every path starts empty, and nothing runs
        /// unless items are selected. MigrationConfig is filled before the begin report so the
        /// report reflects this run; then the hierarchy is built, optionally date-filtered, and
        /// handed to the migrator while StartListening drains items. Every outcome calls
        /// FinishAddItems and awaits the listener before setting the final status, so the listener
        /// has finished before reporting.
        /// </summary>
        private async Task StartMigrate()
        {
            ItemsHierarchy = new List<SKCloudItemInfo>();
            try
            {
                PrepareForMigration();
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.DropBox, "");
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? (TargetExplorer.SiteUrl) : (TargetExplorer.SiteUrl + "/"), TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // Migrate runs save an Import session; any other action type records a
                    // PostMigration session.
                    MigrationConfig.InitializeReport(ActionType == ActionType.Migrate ? MigrationSessionType.Import : MigrationSessionType.PostMigration);
                    MigrationConfig.IsTurbo = _cmTemplateMessage.IsTurboEnabled;
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Begin,
                        ControlType = SharePointSiteObject.DropboxSite
                    });
                    await GetFileFolderHierarchy(SourceExplorer.SelectedResources);

                    // Date filtering happens after the full hierarchy is built, so the entire
                    // selected tree is still listed from Dropbox.
                    if (_cmTemplateMessage != null && _cmTemplateMessage.IsFilterByRangeEnabled)
                    {
                        FilterItems();
                    }
                    
                    await SetRootSiteUrl();

                    var services = new CloudStorageServices() { DropBoxService = _dropBoxService, CloudToken = _dropBoxToken};

                    // The listener starts before the migrator so items it produces are consumed
                    // while it runs rather than after.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    switch (ActionType)
                    {
                        case ActionType.Migrate:
                            using (var skMigrator = MigrationBaseFactory.GetInstance<ISKCloudToSPImport>())
                            {
                                await skMigrator.StartImportFromCloudToSp(ItemsHierarchy, CloudStorage.Dropbox, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage, services);
                            }
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            MigrationStatus = MigrationStatus.Completed;
                            // Only the migrate path copies the final status from MigrationConfig;
                            // post-migration keeps Completed.
                            SetMigrationStatusFromConfig();
                            break;
                        case ActionType.PostMigration:
                            using (var skMigrator = MigrationBaseFactory.GetInstance<ISKColudPostMigrator>())
                            {
                                await skMigrator.StartCloudPostMigration(ItemsHierarchy, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage, services);                                
                            }
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            MigrationStatus = MigrationStatus.Completed;
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartMigrate: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception e)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(e);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // The end report is saved for completed, cancelled and failed runs alike. The
                // completion dialog's second argument is true only for Migrate.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.End,
                    ControlType = SharePointSiteObject.DropboxSite
                });
                NotifyMigrationCompleted();
                IsSrcConnectionEnabled = true;
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                if (TargetItemsExplorer != null) await TargetItemsExplorer.RefreshCollection();
                ShowMigrationCompletionDialog(ActionType, ActionType == ActionType.Migrate);
            }
        }

        /// <summary>
        /// Compares dates only, with both ends inclusive, so a file modified late on the end day is
        /// still kept. Strings are parsed with Convert.ToDateTime, which throws on text it cannot
        /// parse. Files with no client-modified value carry the default DateTime and pass only when
        /// the range starts at its minimum.
        /// </summary>
        bool CompareDate(string modifiedDate)
        {
            DateTime modifyDateTime = Convert.ToDateTime(modifiedDate);
            return modifyDateTime.Date.CompareTo(Convert.ToDateTime(_cmTemplateMessage.FilterRangeStartDate).Date) >= 0 && modifyDateTime.Date.CompareTo(Convert.ToDateTime(_cmTemplateMessage.FilterRangeEndDate).Date) <= 0; 
        }

        /// <summary>
        /// Keeps in-range files, then for each file walks up its parent URLs adding matching
        /// folders until the parent is empty or "/", or an ancestor is already listed. For example,
        /// /A/B/f.txt adds /A/B then /A, and a later /A/C/g.txt adds /A/C and stops at /A. Folders
        /// with no kept files are dropped.
        /// </summary>
        void FilterItems()
        {

            var folders = ItemsHierarchy.Where(item => item.Type == SharePointSiteObject.DropboxFolder).ToList();
            var files = ItemsHierarchy.Where(item => item.Type == SharePointSiteObject.DropboxFile && CompareDate(item.Modified)).ToList();

            ItemsHierarchy = new List<SKCloudItemInfo>(files);

            foreach (var file in files)
            {
                var itemParentUrl = file.Url.GetParentFolderUrl();
                while (!string.IsNullOrEmpty(itemParentUrl) && !itemParentUrl.EqualInvariant("/"))
                {
                    var isItemExists = ItemsHierarchy.Any(ih => ih.Url.EqualInvariant(itemParentUrl));
                    if (isItemExists) break;
                    var folder = folders.FirstOrDefault(f => f.Url.EqualInvariant(itemParentUrl));
                    if (folder != null)
                        ItemsHierarchy.Add(folder);
                    itemParentUrl = itemParentUrl.GetParentFolderUrl();
                }
            }

        }

        /// <summary>
        /// Runs only with items selected and no run in progress. No target site is needed, so the
        /// destination web is named after the chosen SharePoint version and turbo is off. The
        /// listener starts inside the using block, before the inventory data is prepared, and
        /// CompleteAdding follows disposal so the awaited listener can end.
        /// </summary>
        private async Task StartPreparingInventory()
        {
            if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
            {
                ItemsHierarchy = new List<SKCloudItemInfo>();
                IsInventoryStatistics = true;

                try
                {
                    ActionType = ActionType.InventoryOnly;
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.MigrationModule = MigrationModule.Dropbox;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, "Import from Dropbox", "");
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo("", _importCopyOptionsMessage.SPVersion.ToString(), "");
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.IsTurbo = false;
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.Dropbox);
                    MigrationConfig.Report.DestinationName = _importCopyOptionsMessage.SPVersion.ToString();
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Begin
                    });
                    MigrationConfig.NotifyProgress(Constant.FetchingRequiredData);
                    await GetFileFolderHierarchy(SourceExplorer.SelectedResources);
                    using (var cloudInventory = new CloudInventory(MigrationBaseFactory))
                    {
                        BlockingCollectionHandle = Task.Run(StartInventoryListening);
                        await cloudInventory.StartPrepareCloudInventoryData(ItemsHierarchy, _importCopyOptionsMessage);
                    }
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
                catch (OperationCanceledException)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartPreparingInventory: Operation cancelled by User");
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                catch (Exception e)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(e);
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    IsInventoryStatistics = false;
                    // The report is marked inventory-completed for cancelled and failed runs too,
                    // before the end report is saved.
                    MigrationConfig.Report.IsInventoryCompleted = true;
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.End,
                        ControlType = SharePointSiteObject.Inventory
                    });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });

                    ShowMigrationCompletionDialog(ActionType, false);
                }
            }
        }

        #region Data Setup

        /// <summary>
        /// Depth-first: each folder is added before its contents are listed and recursed into, so
        /// parents precede children. A per-item failure is logged and skipped; a folder whose
        /// listing fails keeps its own entry but none of its children. Cancellation is rethrown to
        /// end the whole walk.
        /// </summary>
        private async Task GetFileFolderHierarchy(List<FileSystemObject> items)
        {
            foreach (var item in items)
            {
                try
                {
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                    var fileNameWithOutExtension = item.Name;
                    var fileExtension = string.Empty;
                    if (item.ItemType == SKFileSystemObjectType.File)
                    {
                        // Only a dot after the first character splits the name: "a.b.txt" gives
                        // "a.b" and ".txt", while ".env" stays whole with no extension.
                        var index = item.Name.LastIndexOf(".");
                        if (index > 0)
                        {
                            fileExtension = item.Name.Substring(index);
                            fileNameWithOutExtension = item.Name.Substring(0, index);
                        }
                    }
                    // When special characters are allowed, the base name goes through
                    // ReplaceCharacters using the options' SP version for inventory or the
                    // destination connection's otherwise. Then "vti_" is replaced with
                    // ReplaceWith, or "_" when that is empty, and the extension is appended
                    // unchanged.
                    var itemName = (_importCopyOptionsMessage.CanAllowSpecialChars ? fileNameWithOutExtension.ReplaceCharacters(_importCopyOptionsMessage.ReplaceWith, ActionType == ActionType.InventoryOnly ? _importCopyOptionsMessage.SPVersion : MigrationConfig.DestinationConnection.SPVersion) : fileNameWithOutExtension).Replace("vti_", string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? "_" : _importCopyOptionsMessage.ReplaceWith, false, false) + fileExtension;
                    // Url uses the adjusted name while AbsoluteUrl keeps the original Dropbox
                    // name. A top-level item with no parent gets a leading slash, as in
                    // "/report.pdf".
                    item.Url = item.Parent?.Url + '/' + itemName;
                    item.AbsoluteUrl = item.Parent?.AbsoluteUrl + '/' + item.Name;
                    var itemId = Convert.ToString(Guid.NewGuid());
                    var itemInfo = new SKCloudItemInfo() { Url = item.Url, AbsoluteUrl = item.AbsoluteUrl, Name = itemName, NameWithOutExtension = fileNameWithOutExtension, SourceItemTitle = item.Name, ID = itemId, ParentId = item.Parent?.TurboId ?? ""};
                    if (item.ItemType == SKFileSystemObjectType.File)
                    {
                        itemInfo.Type = SharePointSiteObject.DropboxFile;
                        itemInfo.FullUrl = item.Path;
                        itemInfo.Size = item.Size ?? 0;
                        // Created and Modified both come from the client-modified time, falling
                        // back to the default DateTime text; a missing size counts as 0.
                        itemInfo.Created = item.ClientModified?.ToString() ?? new DateTime().ToString();
                        itemInfo.Modified = item.ClientModified?.ToString() ?? new DateTime().ToString();
                        itemInfo.Extension = fileExtension;
                        ItemsHierarchy.Add(itemInfo);
                    }
                    else
                    {
                        itemInfo.FullUrl = item.Path;
                        itemInfo.Type = SharePointSiteObject.DropboxFolder;
                        ItemsHierarchy.Add(itemInfo);
                        // The folder's generated id is stored as TurboId so its children take it
                        // as ParentId; top-level items get an empty ParentId.
                        item.TurboId = itemId;
                        var childItems = await _dropBoxService.GetFolderContents(item, false);
                        itemInfo.ItemsCount = childItems.Count;
                        await GetFileFolderHierarchy(childItems);
                    }

                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    MigrationConfig.Logger.LogException(e);
                }
            }
        }

        #endregion


        #region Messages Recieved
        /// <summary>
        /// Recieves the message to close the dialog box.
        /// </summary>
        /// <param name="message"></param>
        public void Handle(CloseDialogMessage message)
        {
            // Only dialogs opened by this screen are handled. Closing the completion dialog clears
            // the report and cancellation flag so the next run starts from a fresh state.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogViewModel = null;
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Recieves the message to show the items of the selected target list
        /// </summary>
        /// <param name="message"></param>
        public void Handle(FetchListItemsMessage message)
        {
            // Only right-hand (target) explorer requests are handled. The list pane replaces the
            // site tree, and the destination connection is locked until
            // Handle(SwitchToResourceExplorerMessage) re-enables it.
            if (message != null && message.ViewModelId == ViewModelId && message.ExplorerPosition == ExplorerPosition.Right)
            {
                TargetItemsExplorer = new ListItemExplorerViewModel(
                    MigrationBaseFactory,
                    EventAggregator,
                    SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                    message.List,
                    ExplorerPosition.Right, ViewModelId);

                TargetItemsExplorer.PropertyChanged += TargetItemsExplorer_PropertyChanged;

                TargetExplorerVisibility = Visibility.Collapsed;

                IsDestConnectionEnabled = false;
            }
        }

        /// <summary>
        /// Recieves the message to show the target explorer
        /// </summary>
        /// <param name="message"></param>
        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Right)
            {
                // Making the target explorer visible before nulling TargetItemsExplorer keeps
                // CanShowPropertyTemplateDialog from reading IsBusy on a null explorer.
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        /// <summary>
        /// Handles the message sent by explorer if the drag is detected. It will be recieved by the view model whose ViewModelId matches the ViewModelId
        /// in the message.
        /// </summary>
        /// <param name="message"></param>
        public override void Handle(DraggedMessage message)
        {
            // A drop onto a list item starts the property template dialog only when the same guard
            // that enables the button allows it.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.SPListItem && CanShowPropertyTemplateDialog)
                ShowPropertyTemplateDialog();
        }


        /// <summary>
        /// Handles the message sent by explorer to change web browser visibility
        /// </summary>
        /// <param name="message"></param>
        public void Handle(BrowserVisibilityMessage message)
        {
            // Messages are ignored once the Dropbox explorer is visible or when they request the
            // visibility already in effect.
            if (ViewModelId != message.ViewModelId)
                return;

            if (DBExplorerVisibility == Visibility.Visible ||
                WebBrowserVisibility == message.WebBrowserVisibility)
                return;

            if (message.WebBrowserVisibility == Visibility.Collapsed)
            {
                WebBrowserVisibility = Visibility.Collapsed;

            }
            else if (message.WebBrowserVisibility == Visibility.Visible &&
                WebBrowserVisibility == Visibility.Collapsed)
            {
                WebBrowserVisibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Handles the message sent by the Confirmation/ISVResult window to Start Post Check Migration by View Model with matching ViewModelId
        /// </summary>
        /// <param name="message"></param>
        public void Handle(StartPostCheckMigrationMessage message)
        {
            // Resets the completion state as a dialog close would, then opens the dialog for
            // post-migration. ShowPropertyTemplateDialog is async void, so IsAutoPostMigration
            // stays true only until that method first yields at an incomplete await, not until the
            // dialog closes.
            if (ViewModelId == message.ViewModelId)
            {
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                IsAutoPostMigration = true;
                ShowPropertyTemplateDialog(ActionType.PostMigration);
                IsAutoPostMigration = false;                
            }
        }

        #endregion
    }
}

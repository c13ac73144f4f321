using Autofac;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using NormeZo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tuple = System.Tuple;
using ZetaLongPaths;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Each `Handle` method in this class acts only on messages whose `ViewModelId` matches this
    /// tab's, so several import tabs can share one event aggregator.
    /// </summary>
    public class ImportViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        private FileSystemExplorerViewModel sourceExplorer;
        private SPMigrator.Helper.Common.Connection targetConnection;
        /// <summary>
        /// Holds the last property template dialog after it closes, because later steps still read
        /// it: `ScheduleMigration` takes the schedule settings from it, and `CanIncludeHiddenFiles`
        /// takes the hidden-files choice from it.
        /// </summary>
        private PropertyTemplateDialogViewModel _propertyTemplateDialog;
        private ResourceExplorerViewModel targetExplorer;
        private ListItemExplorerViewModel targetItemsExplorer;
        private Visibility targetExplorerVisibility;
        /// <summary>
        /// Holds the copy options of the current run. It comes from the property template dialog
        /// for migrations and checks, and it is rebuilt with only the date filter settings for
        /// inventories. `CancelIfRequested`, `GenerateReport` and the date filter in
        /// `IterateFileSystemFolders` read it.
        /// </summary>
        private ContentMigrationTemplateMessage _cmTemplateMessage { get; set; }

        /// <summary>
        /// A flat list of every file and folder selected for the run. Child entries point to their
        /// parent folder through `ParentId`, and a parent's entry is added only after the entries
        /// found inside it. The list is rebuilt by each scan and cleared by
        /// `ReleaseMigrationResources`.
        /// </summary>
        List<SKFileSystemTree> _fileSystemTree;
        public FileSystemExplorerViewModel SourceExplorer
        {
            get
            {
                return sourceExplorer;
            }
            set
            {
                // The `CanShow...` getters read the source explorer, so each of them is raised
                // again here to let bound buttons re-evaluate.
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanShowInventoryTemplateDialog);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }


        public SPMigrator.Helper.Common.Connection TargetConnection
        {
            get
            {
                return targetConnection;
            }
            set
            {
                // A null connection, or one marked `IsNew`, is ignored, and the previous target
                // and its explorer stay in place.
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    // A fresh site explorer is built for every accepted connection. Its loader
                    // lambda reads the `targetConnection` field when it runs, so it follows
                    // whatever connection the field holds at that moment.
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, input => ResourceExplorerBase.LoadChildren(input, targetConnection, true), targetConnection.SiteUrl, EventAggregator, targetConnection, ResourceExplorerType.Import, ExplorerPosition.RIGHT, ViewModelId);
                    // The tab title includes the target's site name, so it is raised again once
                    // the target changes.
                    NotifyOfPropertyChange(() => DisplayName);
                    NotifyOfPropertyChange(() => CanShowTemplateMenu);
                }
            }
        }



        public ResourceExplorerViewModel TargetExplorer
        {
            get
            {
                return targetExplorer;
            }
            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get
            {
                return targetItemsExplorer;
            }
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
            }
        }

        public Visibility TargetExplorerVisibility
        {
            get
            {
                return targetExplorerVisibility;
            }
            set
            {
                targetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        public override string DisplayName
        {
            get
            {
                // Before any target is chosen, the title is "My Computer - Target". The getter
                // also refreshes `TabToolTip` as a side effect each time the title is read.
                string targetSiteName = TargetConnection == null ? "Target" : TargetConnection.SiteName;
                string tabName = "My Computer" + " - " + targetSiteName;
                TabToolTip = SKConstant.ImportToSharePoint + "\r\n" + tabName;
                return tabName;
            }
        }


        private bool isMigrtaionInProgress;
        /// <summary>
        /// Raising the `CanShow...` properties here greys out the template and inventory actions
        /// while a run is active.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get { return isMigrtaionInProgress; }
            set
            {
                isMigrtaionInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanShowInventoryTemplateDialog);
            }
        }

        /// <summary>
        /// The import options chosen in the last property or inventory dialog. The scan reads them
        /// for the special-character and "vti_" name rules and for the SharePoint version, and the
        /// services get them as their copy options.
        /// </summary>
        private ImportCopyOptionsMessage _importCopyOptionsMessage { get; set; }
        /// <summary>
        /// Lists the files and subfolders of a path for the recursive scan in
        /// `IterateFileSystemFolders`.
        /// </summary>
        private IZetaFileSystemManager _zetaFileSystemManager { get; set; }

        public bool CanShowTemplateMenu
        {
            get
            {

                // The menu needs both explorers, the source must not be at the root whose
                // `ActiveParent` is the literal "My Computer", neither explorer may be loading,
                // and no run may be active.
                return TargetExplorer != null && SourceExplorer != null && SourceExplorer.ActiveParent != "My Computer" &&
                    !SourceExplorer.IsBusy && !IsMigrationInProgress && !TargetExplorer.IsBusy;
            }
        }

        public ImportViewModel(ILifetimeScope scope, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager,
            IMetroDialogManager dialogManager, IEventAggregator eventAggregator, IFileSystemManager fileSystemManager, IMigrationHistoryManager migrationHistoryManager,
            IResourceExplorerBase resourceExplorerBase, IZetaFileSystemManager zetaFileSystemManager) : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // Sets the module on both the view model and `MigrationConfig` before the source
            // explorer is built, because that explorer receives the same config.
            ConnectionsManager = connectionsManager;
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.ImportContent;


            SourceExplorer = new FileSystemExplorerViewModel(fileSystemManager, eventAggregator, ViewModelId, ExplorerPosition.LEFT, MigrationModule.ImportContent, MigrationConfig) { AllowMultiResourceSelection = true };
            // Relays the source explorer's property changes, such as busy state and selection
            // count, into the `CanShow...` properties through `SourceExplorerEventReciever`.
            SourceExplorer.PropertyChanged += SourceExplorerEventReciever;

            TargetExplorerVisibility = Visibility.Visible;
            // Subscribing here is what routes the `IHandle` messages declared on the class to this
            // instance.
            EventAggregator.Subscribe(this);
            // The destination dropdown raises `ConnectionSelected`, and `TargetConnectionSelected`
            // turns that into a new `TargetConnection` and target explorer.
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Destination, eventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
            _zetaFileSystemManager = zetaFileSystemManager;
        }

        /// <summary>
        /// Drops the explorers' resource lists and detaches every event handler this class
        /// attached. A .NET event holds a reference to its subscriber, so an attached handler would
        /// keep this view model reachable from the explorers.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (SourceExplorer != null)
            {
                SourceExplorer.RawResourceList = SourceExplorer.ResourceList = null;
                SourceExplorer.PropertyChanged -= SourceExplorerEventReciever;
            }


            if (TargetExplorer != null)
            {
                TargetExplorer.RawResources = null;
                TargetExplorer.Resources = null;
            }

            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = TargetItemsExplorer.BindedItems = null;
                // `Handle(FetchListItemsMessage)` attached the same relay handler to the items
                // explorer, so it is detached here as well.
                TargetItemsExplorer.PropertyChanged -= SourceExplorerEventReciever;
            }

            TargetItemsExplorer = null;
            if (TargetConnectionExplorer != null)
                TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
            // Setting `SourceExplorer` to null raises the `CanShow...` notifications. Their
            // getters test `SourceExplorer` for null first, so they don't reach the explorers
            // cleared above.
            SourceExplorer = null;
            TargetExplorer = null;

            base.ReleaseResources();
        }

        protected override void ReleaseMigrationResources()
        {
            // Clears only the state of one run, meaning the scanned tree, the copy options and the
            // last template dialog. The explorers and connections stay in place for the next run.
            _fileSystemTree = null;
            _cmTemplateMessage = null;
            _propertyTemplateDialog = null;
            base.ReleaseMigrationResources();
        }

        #region Template Section
        public async void ShowTemplateMenu()
        {
            if (!IsMigrationInProgress)
            {
                // The source content factory gets no connection or URL, while the target factory
                // gets the chosen connection and site. `TargetExplorer` is dereferenced here, and
                // `CanShowTemplateMenu` requires it to be set.
                var mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator, SPContentFactory(null, null, MigrationBaseFactory), SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory), MigrationBaseFactory)
                {
                    MigrationConfig = MigrationConfig
                };
                await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
        }

        #endregion

        #region UI Action Method
        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            // A new destination chosen while a run is in progress is ignored, so the run keeps the
            // target it started with.
            if (MigrationStatus != MigrationStatus.InProgress)
            {
                if (TargetConnectionExplorer.Connection != null)
                {
                    ResetConnectionFormDigest();
                    // The cloned connection becomes both the config's destination and
                    // `TargetConnection`, whose setter builds a new target explorer.
                    MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
                    // Clearing the mappings makes the next run load the people or group mappings
                    // saved for the new target through `GetSavedPeopleOrGroupMappings`.
                    PeopleOrGroupMappings = null;
                }
            }
        }

        /// <summary>
        /// With `SaveMode.Save`, the report is stamped with the module, this tab's id as
        /// correlation id, and the turbo flag (false when no copy options exist yet). It is then
        /// stored and kept as `CurrentMigrationSession`, which `CancelIfRequested` reads. Any other
        /// mode updates the stored report and marks it Cancelled when `IsDataLow` is set. Errors
        /// are logged and not rethrown, so a failed report write doesn't end the run.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.Save)
                {
                    e.Report.Module = MigrationModule.ImportContent;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = _cmTemplateMessage?.IsTurboEnabled ?? false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.Cancelled;

                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Stores the rows the services queue and keeps the counters up to date. A single row comes
        /// in `e.Item` and a batch in `e.Items`, and `Items` being null is what selects the
        /// single-row path. Errors are logged, and the `finally` refreshes the UI after every call,
        /// whether or not the save worked.
        /// </summary>
        protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    // The file system services queue a row's first save as INSERT and its outcome as Append.
                    case SaveMode.Save:
                    case SaveMode.INSERT:

                        // On an insert, counters change only during pre-migration and
                        // post-migration checks. For a migration, the row is counted when its
                        // outcome arrives through Update or Append.
                        if (e.Items == null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            if (ActionType == ActionType.PreCheck || ActionType == ActionType.PostMigrationCheck)
                                UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            if (ActionType == ActionType.PreCheck || ActionType == ActionType.PostMigrationCheck)
                                UpdateStatistics(e.Items);
                        }
                        break;
                    case SaveMode.Update:
                    case SaveMode.Append:
                        if (e.Items == null)
                        {
                            // A single row gets the report id as its session id before it is
                            // written, so it is filed under the current report.
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items);
                        }
                        break;
                    // `RawSave` rows, such as the error rows from `LogError`, are inserted and
                    // counted at once. An existing session id is kept, and the report id is used
                    // only when the row has none.
                    case SaveMode.RawSave:
                        if (e.Items == null)
                        {
                            if ((e.Item.SessionId ?? Guid.Empty) == Guid.Empty)
                                e.Item.SessionId = e.ReportId;

                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            UpdateStatistics(e.Item);

                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items);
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
        /// Counts each row of a batch the same way as a single row.
        /// </summary>
        private void UpdateStatistics(List<TransferredItem> items)
        {
            foreach (var item in items)
            {
                UpdateStatistics(item);
            }
        }

        /// <summary>
        /// Keeps tracks of migration statistics
        /// </summary>
        /// <param name="item">Transferred item</param>
        private void UpdateStatistics(TransferredItem item)
        {
            // A row in its final state counts as processed (the completion dialog shows it).
            if (item.Status != ItemMigrationStatus.InProgress)
                MigrationConfig.Report.ItemsProcessed++;
            // By De Morgan's law this test is true when `SPObject` is any of the ten listed file,
            // folder, drive, attachment or list-item kinds, or is `List`. Rows of any other kind
            // only raise `ItemsProcessed` above.
            if (!(item.SPObject != SharePointSiteObject.FileSystemFolder && item.SPObject != SharePointSiteObject.Folder && item.SPObject != SharePointSiteObject.FileSystemFile
              && item.SPObject != SharePointSiteObject.File && item.SPObject != SharePointSiteObject.LocalDisk && item.SPObject != SharePointSiteObject.MappedDrive
              && item.SPObject != SharePointSiteObject.Attachment && item.SPObject != SharePointSiteObject.CD_ROM_Drive && item.SPObject != SharePointSiteObject.ListItem
              && item.SPObject != SharePointSiteObject.RemovableDisk)
              || item.SPObject == SharePointSiteObject.List)
            {
                switch (item.Status)
                {
                    case ItemMigrationStatus.Successful:
                        MigrationConfig.Report.Success++;
                        // Bytes become megabytes. For example, an item of 5,242,880 bytes adds 5.0
                        // to `Report.Size`.
                        MigrationConfig.Report.Size += item.Size / 1024.0 / 1024.0;
                        // Data consumption is charged only for real transfers, not for pre-checks
                        // or post-migration checks.
                        if (ActionType != ActionType.PreCheck && !(ActionType == ActionType.PostMigrationCheck))
                            UpdateDataConsumed(item.Size);
                        break;
                    case ItemMigrationStatus.PartiallyCopied:
                        MigrationConfig.Report.PartiallyCopied++;
                        MigrationConfig.Report.Size += item.Size / 1024.0 / 1024.0;
                        if (ActionType != ActionType.PreCheck && !(ActionType == ActionType.PostMigrationCheck))
                            UpdateDataConsumed(item.Size);
                        break;
                    case ItemMigrationStatus.Warning:
                        MigrationConfig.Report.Warning++;
                        // Warnings and errors may end the run, depending on the silent-mode
                        // behaviour chosen in the template dialog.
                        CancelIfRequested(ItemMigrationStatus.Warning);
                        break;
                    case ItemMigrationStatus.Skipped:
                        // A skipped item counts as a success, but its size isn't added and no data
                        // is charged for it.
                        MigrationConfig.Report.Success++;
                        break;
                    case ItemMigrationStatus.Error:
                        MigrationConfig.Report.Error++;
                        CancelIfRequested(ItemMigrationStatus.Error);
                        break;
                    case ItemMigrationStatus.NewlyCreated:
                        break;
                    default:
                        break;
                }
                // The progress bar counts every qualifying row whose `CanIncrementProgressBar` is
                // set, except rows of the SharePoint `File` kind. `FileSystemFile` rows do count.
                if (item.SPObject != SharePointSiteObject.File && item.CanIncrementProgressBar)
                    ListItemsMigrated++;
            }
        }


        /// <summary>
        /// Cancellation by behaviour applies only to migration actions, only once per run
        /// (`IsCancelledByBehaviour` guards it), and never to inventory sessions. It needs
        /// `CurrentMigrationSession`, which `GenerateReport` sets, and `_cmTemplateMessage`, which
        /// the template dialog sets. An Error status is checked against `ErrorBehaviour`, and any
        /// other status against `WarningBehaviour`.
        /// </summary>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            if (ActionType == ActionType.Migration && !IsCancelledByBehaviour && CurrentMigrationSession.SessionType != MigrationSessionType.Inventory)
            {
                bool cancelByError = (status == ItemMigrationStatus.Error ?
                                                _cmTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.CancelOperation :
                                                _cmTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.CancelOperation);

                if (cancelByError && IsMigrationInProgress)
                {
                    // Cancelling the shared token makes the services throw
                    // `OperationCanceledException`. `StartMigrate` catches it, and because
                    // `IsCancelledByBehaviour` is set, it then calls `CnvrtStartedToCancel`.
                    CancelSource.Cancel();
                    IsCancellationInProgress = IsCancelledByBehaviour = true;
                }
            }
        }
        #endregion

        #region Migration Section
        /// <summary>
        /// Raised for any property change on the source explorer or the items explorer, so the
        /// action buttons follow their busy state and selection.
        /// </summary>
        private void SourceExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
            NotifyOfPropertyChange(() => CanShowInventoryTemplateDialog);
        }

        public bool CanShowPropertyTemplateDialog
        {
            get
            {
                // The site explorer is collapsed only while a list's items explorer is open, so
                // `TargetItemsExplorer` is reached only when it has been set. The handler that
                // collapses the site explorer sets it in the same step.
                return SourceExplorer != null && SourceExplorer.ActiveParent != SKConstant.MyComputer && !SourceExplorer.IsBusy && SourceExplorer.SelectedResourcesCount > 0 && (TargetExplorerVisibility == Visibility.Collapsed)
                         && !IsMigrationInProgress && !TargetItemsExplorer.IsBusy;
            }
        }

        public bool CanShowInventoryTemplateDialog
        {
            get
            {
                // An inventory needs only a source selection. No target list is required.
                return SourceExplorer != null && SourceExplorer.ActiveParent != SKConstant.MyComputer &&
                         SourceExplorer.SelectedResourcesCount > 0 && !SourceExplorer.IsBusy && !IsMigrationInProgress;
            }
        }

        /// <summary>
        /// Called from the drag handler. `FindPitFalls` runs on a worker thread against the open
        /// list's id. If the list has email notification, event receivers or workflows, a warning
        /// dialog opens, and only Ok goes on to the property dialog. Otherwise the dialog opens at
        /// once. Exceptions are caught and logged inside the method, because an `async void` method
        /// gives its caller nothing to await.
        /// </summary>
        public async void CheckNotifications()
        {
            try
            {
                IsBusy = true;
                var skPitfall = await Task.Run(() => SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).FindPitFalls(TargetItemsExplorer.CurrentList.ID));
                if ((skPitfall != null) && (skPitfall.IsEmailNotificationEnabled || skPitfall.IsEventRecieverEnabled || skPitfall.IsWorkflowEnabled))
                {
                    var emailNotificationDialog = new EmailNotificationDialogViewModel(skPitfall, ViewModelId);
                    var dialogResult = await DialogManager.ShowModalPopup(emailNotificationDialog, this);
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        // Busy is cleared before the next dialog opens, because
                        // `ShowPropertyTemplateDialog` sets busy and its own popup flag itself.
                        IsBusy = false;
                        await ShowPropertyTemplateDialog();
                    }
                }
                else
                {
                    IsBusy = false;
                    await ShowPropertyTemplateDialog();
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

        public async Task ShowPropertyTemplateDialog(ActionType actionType = ActionType.Migration)
        {
            // The low disk space dialog runs first, and the whole flow stops when it returns
            // false.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    // Guards against a second drag opening another dialog while one is open or a
                    // run it started is still awaited. The `finally` clears the flag only after
                    // the scheduled or started run returns.
                    if (!IsAlreadyOpnedPopup)
                    {
                        IsBusy = IsAlreadyOpnedPopup = true;
                        ActionType = actionType;
                        _contentMigrationInputPackage = new ContentMigrationInputPackage()
                        {
                            TargetConnection = TargetConnection,
                            TargetList = TargetExplorer.SelectedResource.Resource
                        };
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                        MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();

                        _propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory, EventAggregator, _contentMigrationInputPackage, ViewModelId, MigrationModule.ImportContent)
                        {
                            ShowTurboButton = (HasAzureConection && TargetConnection.Environment == SharePointEnvironment.Office365),
                            FileSystemHierarchy = SourceExplorer.SelectedResources.ToList(),
                            DestFolderUrl = TargetItemsExplorer.FolderUrl
                        };
                        // During a post-migration check started from the completion dialog, the
                        // replacement text from the previous run's import options is carried into
                        // the dialog.
                        if (IsAutoPostMigration)
                            _propertyTemplateDialog.ReplaceWith = _importCopyOptionsMessage?.ReplaceWith;

                        // Checks reuse the dialog, but with a Continue button and with no turbo
                        // option.
                        if (actionType != ActionType.Migration)
                        {
                            _propertyTemplateDialog.ButtonText = Constant.Continue;
                            _propertyTemplateDialog.ShowTurboButton = false;
                            _propertyTemplateDialog.TurboModeVisibility = Visibility.Collapsed;
                        }

                        var dialogResult = await DialogManager.ShowModalPopup(_propertyTemplateDialog, this);
                        if (dialogResult.Result == MetroDialogResult.Ok)
                        {
                            IsBusy = false;
                            // On Ok, the dialog returns its copy options in `Data` and the import
                            // options in `ExtraData`. A result of another type throws at the cast,
                            // and the outer `catch` logs it.
                            _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                            _importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
                            // The same confirmed options either save a scheduled job or start the
                            // action now.
                            if (_propertyTemplateDialog.IsScheduledMigration)
                                await ScheduleMigration();
                            else
                                await StartMigrate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                    IsAlreadyOpnedPopup = false;
                }
            }
        }


        /// <summary>
        /// Opens the inventory options dialog. On Ok it keeps the hidden-files choice for
        /// `CanIncludeHiddenFiles` and the import options carried in the start message, then runs
        /// the inventory. Busy is cleared in every case.
        /// </summary>
        public async void ShowInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    IsBusy = true;

                    var inventoryOptionsDialogViewModel = new InventoryOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationModule.ImportContent, MigrationConfig, TargetConnection);

                    var dialogResult = await DialogManager.ShowModalPopup(inventoryOptionsDialogViewModel, this);
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        _canIncludeHiddenFiles = inventoryOptionsDialogViewModel.CanIncludeHiddenFiles;

                        StartInventoryMessage message = (StartInventoryMessage)dialogResult.Data;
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
        /// The hidden-files choice from the inventory dialog. It is read only while `ActionType` is
        /// `Inventory`.
        /// </summary>
        bool _canIncludeHiddenFiles;
        /// <summary>
        /// The target connection and list given to the property dialog.
        /// `GetSavedPermissionLevelMappings` later reads it to build default permission mappings.
        /// </summary>
        ContentMigrationInputPackage _contentMigrationInputPackage;

        private async Task StartPreparingInventory()
        {
            // An inventory needs at least one selected source item and no active run. Otherwise
            // the call does nothing.
            if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
            {
                IsInventoryStatistics = true;
                try
                {
                    // `ActionType` has to be `Inventory` before the scan, because the scan then
                    // checks read access, records all owners and counts folder contents.
                    ActionType = ActionType.Inventory;
                    PrepareForMigration();

                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.MigrationModule = MigrationModule.ImportContent;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.FileSystem, "");
                    // An inventory has no target web, so the destination is named only by the
                    // SharePoint version chosen in the options.
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo("", _importCopyOptionsMessage.SPVersion.ToString(), "");
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;

                    // The services and the scan observe this token, and `CancelIfRequested`
                    // cancels through the same source.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    FetchFSUserMappings();
                    MigrationConfig.IsTurbo = false;



                    // The report is created and saved before the scan, so the error rows
                    // `LogError` writes during the scan carry its id.
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.ImportContent);
                    MigrationConfig.Report.DestinationName = _importCopyOptionsMessage.SPVersion.ToString();
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Save,
                        ControlType = SharePointSiteObject.InventoryControl
                    });

                    MigrationConfig.NotifyProgress(Constant.FetchingRequiredData);
                    // The scan walks the disk on a worker thread and fills `_fileSystemTree`.
                    await Task.Run(() => PopullateDirectoryDictionary());


                    // Only the date filter settings are copied into the template message.
                    // `FilterFileSystemByDate` then uses them to narrow the scanned tree.
                    _cmTemplateMessage = new ContentMigrationTemplateMessage()
                    {
                        IsFilterByRangeEnabled = _importCopyOptionsMessage.IsFilterByRangeEnabled,
                        FilterByRangeType = _importCopyOptionsMessage.FilterByRangeType,
                        FilterRangeEndDate = _importCopyOptionsMessage.FilterRangeEndDate,
                        FilterRangeStartDate = _importCopyOptionsMessage.FilterRangeStartDate
                    };

                    using (IFileSystemManager fsManager = MigrationBaseFactory.GetInstance<IFileSystemManager>())
                    {
                        _fileSystemTree = await Task.Run(() => fsManager.FilterFileSystemByDate(_fileSystemTree, _cmTemplateMessage));
                    }


                    using (ISKFileSystemInventory skMigrator = MigrationBaseFactory.GetInstance<ISKFileSystemInventory>())
                    {
                        // The listener starts before the producer, so inventory items are drained
                        // while they are produced.
                        BlockingCollectionHandle = Task.Run(() => StartInventoryListening());
                        await skMigrator.StartPrepareFileSystemInventoryData(_fileSystemTree, _importCopyOptionsMessage);

                    }

                    // Closing the inventory queue lets the listener finish once the queue is
                    // empty, and awaiting it ensures every item is stored before the final report
                    // update. Each `catch` does the same, so the listener can't wait forever after
                    // a failure.
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
                catch (OperationCanceledException)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartPreparingInventory: Operation cancelled by User");
                    // User or behaviour cancellation ends as Stopped, while any other error ends
                    // as Cancelled.
                    MigrationStatus = MigrationStatus.Stopped;
                }
                catch (Exception ex)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                finally
                {
                    // The `finally` marks the inventory complete, updates the stored report,
                    // refreshes the recent sessions list and shows the completion dialog, whether
                    // the run succeeded, stopped or failed.
                    IsInventoryStatistics = false;
                    MigrationConfig.Report.IsInventoryCompleted = true;
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Update,
                        ControlType = SharePointSiteObject.InventoryControl
                    });
                    // Sending Mofication Status
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });

                    // Showing Migration complete dialog

                    ShowMigrationCompletionDialog(ActionType, false);

                }
            }
        }

        /// <summary>
        /// Loads the file-system users and groups once per config. A non-empty list from an earlier
        /// run is reused. When the list is null or empty, it is filled from four calls: users and
        /// groups, each with both flag values.
        /// </summary>
        private void FetchFSUserMappings()
        {
            if (MigrationConfig.FSUserOrGroups == null || MigrationConfig.FSUserOrGroups.Count == 0)
            {
                using (IFSPrincipalManager fsPrincipalManager = MigrationBaseFactory.GetInstance<IFSPrincipalManager>())
                {
                    MigrationConfig.FSUserOrGroups = new List<FSUserOrGroupInfo>();
                    MigrationConfig.FSUserOrGroups.AddRange(fsPrincipalManager.GetUsersInFSUserOrGroupInfo(false));
                    MigrationConfig.FSUserOrGroups.AddRange(fsPrincipalManager.GetUsersInFSUserOrGroupInfo(true));
                    MigrationConfig.FSUserOrGroups.AddRange(fsPrincipalManager.GetGroupsInFSUserOrGroupInfo(false));
                    MigrationConfig.FSUserOrGroups.AddRange(fsPrincipalManager.GetGroupsInFSUserOrGroupInfo(true));
                }

            }
        }

        private async Task StartMigrate()
        {
            if (SourceExplorer.SelectedResources.Count > 0)
            {
                // Starts as an already completed task, so the `catch` blocks can await it even
                // when only a pre-check starts a second listener.
                Task inventoryTask = Task.FromResult(0);
                try
                {
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.MigrationModule = MigrationModule.ImportContent;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.FileSystem, "");
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;

                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    // Turbo follows the choice made in the template dialog.
                    MigrationConfig.IsTurbo = _cmTemplateMessage.IsTurboEnabled;
                    FetchFSUserMappings();
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();
                    // When no permission level mappings are in memory, they are loaded from saved
                    // mappings or built from defaults. See `GetSavedPermissionLevelMappings`.
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    // Migration maps to a Migration session and PreCheck to a PreMigrationTool
                    // session. Every other action type becomes a PostMigrationTool session.
                    MigrationConfig.InitializeReport(ActionType == ActionType.Migration ? MigrationSessionType.Migration : ActionType == ActionType.PreCheck
                        ? MigrationSessionType.PreMigrationTool : MigrationSessionType.PostMigrationTool);
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Save,
                        ControlType = SharePointSiteObject.InventoryControl
                    });
                    await SetRootSiteUrl();
                    MigrationConfig.NotifyProgress(Constant.FetchingRequiredData);
                    // Runs after `ActionType` and the copy options are set, because the scan reads
                    // both: hidden files, the date filter, and whether folder counts are kept.
                    await Task.Run(() => PopullateDirectoryDictionary());
                    switch (ActionType)
                    {
                        // A migration drains only the transferred-item queue. After the importer
                        // returns, the queue is closed, the listener is awaited, and the final
                        // status is taken from the config.
                        case ActionType.Migration:
                            BlockingCollectionHandle = Task.Run(() => StartListening());
                            using (ISKFileSystemToSPImporter skMigrator = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                            {
                                await skMigrator.StartImportFromFsToSP(_fileSystemTree, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage);
                            }
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            SetMigrationStatusFromConfig();
                            break;
                        case ActionType.PreCheck:
                            // A pre-check feeds both the transferred-item queue and the inventory
                            // queue, so both listeners run and both queues are closed before they
                            // are awaited.
                            BlockingCollectionHandle = Task.Run(() => StartListening());
                            inventoryTask = Task.Run(() => StartInventoryListening());
                            using (ISKFileSystemToSpPreMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKFileSystemToSpPreMigrator>())
                            {
                                await skMigrator.FSToSPPreMigrationCheck(_fileSystemTree, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage);
                            }
                            MigrationConfig.FinishAddItems();
                            MigrationConfig.InventoryItems.CompleteAdding();
                            await BlockingCollectionHandle;
                            await inventoryTask;
                            break;
                        default:
                            using (ISkFileSystemPostMigration skMigrator = MigrationBaseFactory.GetInstance<ISkFileSystemPostMigration>())
                            {
                                // The post-migration check sets its action type on the factory's
                                // config before the service starts.
                                MigrationBaseFactory.MigrationConfig.ActionType = ActionType.PostMigrationCheck;
                                BlockingCollectionHandle = Task.Run(() => StartListening());
                                await Task.Run(() => skMigrator.StartFileSystemPostMigration(_fileSystemTree, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl,
                                     _importCopyOptionsMessage, _cmTemplateMessage));
                            }
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            MigrationStatus = MigrationStatus.Completed;
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Both queues are closed here, whatever the action type, so every listener
                    // that was started can end and be awaited.
                    MigrationConfig.InventoryItems.CompleteAdding();
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    await inventoryTask;
                    MigrationConfig.Logger.LogError("StartMigrate: Operation cancelled by User");
                    MigrationStatus = MigrationStatus.Stopped;
                    if (IsCancelledByBehaviour)
                        await CnvrtStartedToCancel();
                }
                catch (Exception ex)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    await inventoryTask;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                finally
                {
                    IsAlreadyOpnedPopup = false;
                    // Only a pre-check fills the inventory queue, so only a pre-check marks the
                    // inventory part of the report as complete.
                    if (ActionType == ActionType.PreCheck)
                        MigrationConfig.Report.IsInventoryCompleted = true;
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Update,
                        ControlType = SharePointSiteObject.InventoryControl
                    });
                    // Sending Migration Status
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                    // Reloads the target list's items so imported content appears. It is skipped
                    // when the items pane was closed during the run.
                    if (TargetItemsExplorer != null) await TargetItemsExplorer.RefreshCollection();

                    // Showing Migration complete dialog

                    ShowMigrationCompletionDialog(ActionType, ActionType == ActionType.Migration);

                }
            }
        }

        #endregion



        #region Save Mappings


        /// <summary>
        /// Runs on a worker thread. The saved mappings are looked up under the key
        /// "&lt;module&gt;::&lt;target site URL&gt;". When nothing is saved, a permission mapping
        /// dialog view model is built without being shown: it loads the default permissions, `Save`
        /// is called, and its mappings are used. Either result is also stored in
        /// `PermisssionLevelMappings`, so the next run skips the lookup.
        /// </summary>
        private async Task<List<SKPermission>> GetSavedPermissionLevelMappings()
        {
            return await Task.Run(async () =>
            {
                var permissions = MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(SKConstant.PermissionLevelPath, $"{MigrationConfig.MigrationModule}::{TargetConnection.SiteUrl}");
                if (permissions == null)
                {
                    var PermissionMappingDialogView = new PermissionLevelMappingsDialogViewModel(EventAggregator, default, SPContentFactory(_contentMigrationInputPackage.TargetConnection, _contentMigrationInputPackage.TargetSiteUrl, MigrationBaseFactory),
                    SPContentFactory(_contentMigrationInputPackage.TargetConnection, _contentMigrationInputPackage.TargetConnection.SiteUrl, MigrationBaseFactory), MigrationConfig)
                    {
                        IsFromImport = true
                    };
                    await PermissionMappingDialogView.GetDefaultPermissions(false);
                    PermissionMappingDialogView.Save();
                    var list = PermissionMappingDialogView.PermissionLevelMappings;
                    return PermisssionLevelMappings = list;
                }
                else
                {
                    var list = permissions?.PermissionMappings;
                    return PermisssionLevelMappings = list;
                }
            });
        }

        private List<SKPeopleOrGroupInfo> GetSavedPeopleOrGroupMappings()
        {
            var userOrGroupMapping = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, TargetConnection.RootSiteUrl + (TargetConnection.RootSiteUrl.EndsWith("/") ? "" : "/"));
            var list = userOrGroupMapping?.UserOrGroupMappings;
            return PeopleOrGroupMappings = list;
        }
        #endregion

        #region Scheduling Part
        /// <summary>
        /// Saves the run as a scheduled job instead of running it. The tree, config, copy options
        /// and target are serialized into a `ScheduledItem`. A message dialog then reports success
        /// or failure.
        /// </summary>
        private async Task ScheduleMigration()
        {
            if (SourceExplorer.SelectedResources.Count > 0)
            {
                #region Some Checks will be applied here
                //if Authentiacation type is Web login prompt then show warning
                if (TargetConnection.AuthenticationType == AuthenticationType.WebLoginPrompt)
                {
                    // Connections that use `WebLoginPrompt` authentication are refused with a
                    // warning, and no job is saved.
                    var messageDialog = new
                        ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg, "OK", DialogButtons.OK);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                    return;
                }
                #endregion
                IsBusy = true;
                // Scheduling doesn't go through `PrepareForMigration`, so a fresh token source is
                // made here for the scan to observe.
                CancelSource = new CancellationTokenSource();
                MigrationConfig.CancellationToken = CancelSource.Token;
                // With `isScheduled` set, selected folders are recorded but not walked, so the job
                // keeps only the top-level selection.
                await Task.Run(() => PopullateDirectoryDictionary(true));
                IsBusy = false;
                // When the scan produced nothing, no job is saved and no dialog appears.
                if (_fileSystemTree.Count > 0)
                {

                    var isScheduled = true;
                    try
                    {
                        IsBusy = true;
                        MigrationConfig.DestinationConnection = TargetConnection;

                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.FileSystem, "");
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                        MigrationConfig.Template = null;
                        MigrationConfig.SiteTemplateMappings = null;
                        MigrationConfig.IsTurbo = _cmTemplateMessage.IsTurboEnabled;
                        await SetRootSiteUrl();
                        ImportAdditionalOptions adnlOptions = new ImportAdditionalOptions()
                        {
                            LibraryId = TargetExplorer.SelectedResource.Resource.ID,
                            FolderUrl = TargetItemsExplorer.FolderUrl,
                            ImportCopyOptions = _importCopyOptionsMessage
                        };
                        var scheduledItem = new ScheduledItem()
                        {
                            Name = _propertyTemplateDialog.ScheduleJobConfiguration.ScheduleName,
                            ScheduledDate = _propertyTemplateDialog.ScheduleJobConfiguration.ScheduledDate,
                            CreatedOn = DateTime.Now,
                            MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                            SharePointObect = SharePointSiteObject.MigrationScheduler,
                            MigrationModule = MigrationModule.ImportContent,
                            MigrationStatus = ScheduledMigrationStatus.Pending,
                            SelectedSourceItems = JsonConvert.SerializeObject(_fileSystemTree),
                            CopyOptions = SerializationHelper.Serialize(_cmTemplateMessage),
                            AditionalInfo = SerializationHelper.Serialize(adnlOptions),
                            ScheduleInterval = _propertyTemplateDialog.ScheduleJobConfiguration.SelectedInterval,
                            ScheduleConfig = _propertyTemplateDialog.ScheduleJobConfiguration.ScheduleConfig,
                            StartsFrom = _propertyTemplateDialog.ScheduleJobConfiguration.StartFrom,
                            EndsOn = _propertyTemplateDialog.ScheduleJobConfiguration.EndsOn
                        };
                        // Jobs without a parent schedule get id 0 and an empty parent name.
                        if (_propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent != null)
                        {
                            scheduledItem.ParentId = _propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent.Id;
                            scheduledItem.ParentName = _propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent.Title;
                        }
                        else
                        {
                            scheduledItem.ParentId = 0;
                            scheduledItem.ParentName = string.Empty;
                        }
                        await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                    }
                    catch (Exception ex)
                    {
                        isScheduled = false;
                        MigrationConfig.Logger.LogException(ex);
                    }
                    finally
                    {
                        IsBusy = false;
                        // The scheduled migrations list is refreshed only when the save worked.
                        // The dialog text follows the same flag.
                        if (isScheduled)
                            EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                        var messageDialog = new
                            ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                            isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.OK);
                        await DialogManager.ShowModalPopup(messageDialog, this);
                    }
                }
            }
        }

        #endregion

        #region File System Section
        /// <summary>
        /// Builds `_fileSystemTree` from the source selection. Selected files are handled first,
        /// then selected folders, which `IterateFileSystemFolders` walks recursively unless
        /// `isScheduled` is set. A file or folder that fails is logged through `LogError` and
        /// skipped, so one bad entry doesn't stop the scan. Cancellation is the only error the
        /// method rethrows.
        /// </summary>
        private void PopullateDirectoryDictionary(bool isScheduled = false)
        {
            try
            {
                FileOrFolderPermission fileOrFolderPermission = new FileOrFolderPermission();
                _fileSystemTree = null;
                _fileSystemTree = new List<SKFileSystemTree>();
                IEnumerable<FileInformation> hashPaths = new List<FileInformation>();
                // Any selected resource whose type is not a folder or a drive type is treated as a
                // single file.
                hashPaths =
                    SourceExplorer.SelectedResources.Where(res =>
                        res.Type != Constant.FileFolder && res.Type != ("Local Disk") &&
                        res.Type != ("Mapped Drive") && res.Type != ("CD-ROM") &&
                        res.Type != ("Removable Disk"))
                        .ToList();

                foreach (var hashEntry in hashPaths)
                {
                    ZlpFileInfo fsInfo = null;
                    try
                    {
                        fsInfo = new ZlpFileInfo(hashEntry.Path);
                        // Builds the target name. Special characters are replaced only when the
                        // options allow it, then "vti_" is replaced by the replacement text, or by
                        // "_" when that is empty. For example, "my_vti_notes.txt" with empty
                        // replacement text becomes "my__notes.txt".
                        var fileName = (_importCopyOptionsMessage.CanAllowSpecialChars ? fsInfo.NameWithoutExtension.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection?.SPVersion??_importCopyOptionsMessage.SPVersion) : fsInfo.NameWithoutExtension)
                            .Replace("vti_",
                            !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_");

                        var name = fileName + fsInfo.Extension;
                        if (ActionType == ActionType.Inventory)
                        {
                            var hasAccess = false;
                            bool isCheckError = false;

                            var builtInFsInfo = new FileInfo(hashEntry.Path);
                            try
                            {
                                // Despite its name, `hasAccess` ends up true when the read check
                                // returns false or throws, and such files are logged and left out
                                // of the tree.
                                hasAccess = !fileOrFolderPermission.HasAccess(builtInFsInfo, FileSystemRights.Read);
                            }
                            catch (Exception ex)
                            {
                                isCheckError = true;
                                MigrationConfig.Logger.LogException(ex);
                                hasAccess = true;
                            }
                            if (hasAccess)
                            {
                                // Permission details are gathered only when the access check
                                // itself did not throw.
                                LogError(hashEntry.Name, "", SharePointSiteObject.FileSystemFile, null, builtInFsInfo, isCheckError ? null : GetPermissionsInfo(fileOrFolderPermission, builtInFsInfo));
                                continue;
                            }
                        }
                        // Top-level files have no `ParentId`, and their `Url` is just the cleaned
                        // name. Inventories record all owners, while other actions record one
                        // owner.
                        _fileSystemTree.Add(new SKFileSystemTree()
                        {
                            FullUrl = fsInfo.FullName,
                            Name = name,
                            Url = name,
                            Type = SharePointSiteObject.FileSystemFile,
                            ID = Convert.ToString(Guid.NewGuid()),
                            Size = Convert.ToDouble(fsInfo.Length),
                            Created = Convert.ToString(fsInfo.CreationTime),
                            Modified = Convert.ToString(fsInfo.LastWriteTime),
                            Author = ActionType == ActionType.Inventory ? fsInfo.GetOwners() : fsInfo.GetOwner(),
                            Extension = fsInfo.Extension,
                            AbsoluteUrl = hashEntry.Name,
                            NameWithOutExtension = fsInfo.NameWithoutExtension,
                            SourceItemTitle = !string.IsNullOrEmpty(fsInfo.Name) ? fsInfo.Name : name
                        });
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                        LogError(hashEntry.Name, ex.Message, SharePointSiteObject.FileSystemFile, null, fsInfo.ToBuiltIn());
                    }
                }

                var hashDirPaths =
                                SourceExplorer.SelectedResources.Where(res =>
                                    res.Type == Constant.FileFolder)
                                    .ToList();

                foreach (var folder in hashDirPaths)
                {
                    try
                    {
                        // Checked before each top-level folder, so a cancel stops the scan between
                        // folders.
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                        var folderId = Convert.ToString(Guid.NewGuid());

                        var title = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? folder.Name.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection?.SPVersion??_importCopyOptionsMessage.SPVersion) : folder.Name, "vti_",
                                                    !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);

                        SKFileSystemTree folderSize = new SKFileSystemTree();
                        // For scheduled jobs the folder summary stays empty, so the folder's count
                        // and size are 0.
                        if (!isScheduled)
                            folderSize = IterateFileSystemFolders(folder.Path, folder.Name, folderId);
                        // `IsError` on a selected folder can be set by `IterateFileSystemFolders`
                        // during an inventory, when an unreadable subfolder has the same name.
                        // Such a folder gets no entry of its own.
                        if (!folder.IsError)
                            _fileSystemTree.Add(new SKFileSystemTree()
                            {
                                FullUrl = folder.Path,
                                Url = "" + "/" + title,
                                AbsoluteUrl = "" + "/" + folder.Name,
                                Name = title,
                                NameWithOutExtension = folder.Name,
                                SourceItemTitle = folder.Name,
                                Type = SharePointSiteObject.FileSystemFolder,
                                ID = folderId,
                                Created = Convert.ToString(folder.Created),
                                Modified = Convert.ToString(folder.Modified),
                                ItemsCount = (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderSize.ItemsCount : 0),
                                FolderSize = (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderSize.FolderSize : 0)
                            });
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so that the per-folder `catch` below doesn't swallow a cancel
                        // and log it as a folder error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                        LogError(folder.Name, ex.Message, SharePointSiteObject.FileSystemFolder, new DirectoryInfo(folder.Path));
                    }
                }
            }
            catch (Exception ex)
            {
                // A cancel is passed on to the caller. Any other error is logged, and the tree
                // built so far is kept.
                if (MigrationConfig.CancellationToken.IsCancellationRequested)
                    throw;
                MigrationConfig.Logger.LogException(ex);
            }
        }


        /// <summary>
        /// Returns the readable permission text in `Item1` and, in `Item2`, whether any rule is not
        /// inherited. Rules are read from the file when one is given, otherwise from the directory.
        /// A line is added for each rule with non-empty permission text, but every rule counts
        /// toward `Item2`. For example, an inherited Read rule plus an explicit rule gives two
        /// lines and `Item2` true. Any exception empties the text but keeps the flag as far as it
        /// was computed.
        /// </summary>
        Tuple<string, bool> GetPermissionsInfo(FileOrFolderPermission fileOrFolderPermission, FileInfo fileInfo, DirectoryInfo directory = null)
        {
            var permissionInfo = string.Empty;
            var hasUniquePermission = false;
            try
            {
                var authorizationRuleCollection = fileInfo != null ? fileOrFolderPermission.GetAuthRuleCollection(fileInfo) : fileOrFolderPermission.GetRules(directory);

                if (authorizationRuleCollection != null)
                {
                    using (var fsPermissionManager = MigrationConfig.Scope.Resolve<IFSPermissionManager>())
                    {
                        foreach (FileSystemAccessRule fsRule in authorizationRuleCollection)
                        {
                            var permission = fsPermissionManager.GetPermissionsInventory(fsRule);
                            if (!string.IsNullOrEmpty(permission))
                                permissionInfo += $"\n Name : {fsRule.IdentityReference} , Permissions : {permission}, PermissionType : {fsRule.AccessControlType}, IsUnique : {!fsRule.IsInherited}\n";
                            hasUniquePermission = hasUniquePermission || !fsRule.IsInherited;
                        }
                    }
                }
            }
            catch (Exception)
            {
                permissionInfo = string.Empty;
            }
            return new Tuple<string, bool>(permissionInfo, hasUniquePermission);
        }


        /// <summary>
        /// Walks one folder depth-first. Each kept file and subfolder is added to `_fileSystemTree`
        /// with `parentId` as its parent. The return value is a summary, not a tree entry:
        /// `ItemsCount`, `FolderSize` and `IsError`, which is set when a direct subfolder could not
        /// be read. Callers use the summary for the folder's own entry.
        /// </summary>
        private SKFileSystemTree IterateFileSystemFolders(string folderPath, string parentFolderUrl, string parentId)
        {
            string folderUrlPath = String.Empty;
            FileOrFolderPermission fileOrFolderPermission = new FileOrFolderPermission();
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
            SKFileSystemTree folderSize = new SKFileSystemTree();
            List<ZlpFileInfo> files = new List<ZlpFileInfo>();

            // When the date filter is on, files are kept only inside the inclusive range, using
            // the last write time for the Modified timestamp and the creation time otherwise.
            if (_cmTemplateMessage != null && _cmTemplateMessage.IsFilterByRangeEnabled)
            {
                var startDate = Convert.ToDateTime(_cmTemplateMessage?.FilterRangeStartDate);
                var endDate = Convert.ToDateTime(_cmTemplateMessage?.FilterRangeEndDate);
                files = _zetaFileSystemManager.GetFiles(folderPath)
                         .Where(s => CanShowFile(s)).ToList()
                         .Where(file => _cmTemplateMessage.FilterByRangeType == TimeStamps.Modified ? file.LastWriteTime >= startDate && file.LastWriteTime <= endDate
                               : file.CreationTime >= startDate && file.CreationTime <= endDate).ToList();
            }
            else
                files = _zetaFileSystemManager.GetFiles(folderPath).Where(s => CanShowFile(s)).ToList();
            folderUrlPath = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? parentFolderUrl.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection?.SPVersion ?? _importCopyOptionsMessage.SPVersion) : parentFolderUrl, "vti_",
                                !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
            // Counts every file that passed the filters, including those later skipped for errors
            // or denied access. For example, during an inventory, 3 files plus 2 subfolders of 4
            // items each give 3 + 2 + 8 = 13.
            folderSize.ItemsCount = (folderSize.ItemsCount + files?.Count()) ?? 0;

            foreach (var fsInfo in files)
            {
                try
                {
                    // Files the lister marked as errors are skipped without being logged.
                    if (fsInfo.IsError)
                    {
                        continue;
                    }

                    // Inventories log unreadable files and leave them out of the tree, the same
                    // way as for top-level files.
                    if (ActionType == ActionType.Inventory)
                    {
                        var hasAccess = false;
                        bool isCheckError = false;

                        try
                        {
                            hasAccess = !fileOrFolderPermission.HasAccess(fsInfo.ToBuiltIn(), FileSystemRights.Read);
                        }
                        catch (Exception ex)
                        {
                            isCheckError = true;
                            MigrationConfig.Logger.LogException(ex, "While checking access for file '" + fsInfo.FullName + "'. following exception occurred: ");
                            hasAccess = true;
                        }
                        if (hasAccess)
                        {
                            var builtInFsInfo = fsInfo.ToBuiltIn();
                            LogError(fsInfo.Name, "", SharePointSiteObject.FileSystemFile, null, builtInFsInfo, isCheckError ? null : GetPermissionsInfo(fileOrFolderPermission, builtInFsInfo));
                            continue;
                        }
                    }

                    var fileName = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? fsInfo.NameWithoutExtension.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection?.SPVersion??_importCopyOptionsMessage.SPVersion) : fsInfo.NameWithoutExtension, "vti_",
                            !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);

                    var name = fileName + fsInfo.Extension;
                    _fileSystemTree.Add(new SKFileSystemTree()
                    {
                        FullUrl = fsInfo.FullName,
                        Name = name,
                        Url = folderUrlPath + "/" + name,
                        AbsoluteUrl = parentFolderUrl + "/" + fsInfo.Name,
                        IsHidden = ((fsInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden),
                        Type = SharePointSiteObject.FileSystemFile,
                        ID = Convert.ToString(Guid.NewGuid()),
                        ParentId = parentId,
                        Size = Convert.ToDouble(fsInfo.Length),
                        Created = Convert.ToString(fsInfo.CreationTime),
                        Modified = Convert.ToString(fsInfo.LastWriteTime),
                        Author = ActionType == ActionType.Inventory ? fsInfo.GetOwners() : fsInfo.GetOwner(),
                        Extension = fsInfo.Extension,
                        NameWithOutExtension = fsInfo.NameWithoutExtension,
                        SourceItemTitle = !string.IsNullOrEmpty(fsInfo.Name) ? fsInfo.Name : name
                    });

                    // File sizes are summed for every action, but subfolder totals are added only
                    // for inventories and pre-checks.
                    folderSize.FolderSize = folderSize.FolderSize + Convert.ToDouble(fsInfo.Length);
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                    LogError(fsInfo.Name, ex.Message, SharePointSiteObject.FileSystemFile, null, fsInfo.ToBuiltIn());
                }
            }

            var folders = _zetaFileSystemManager.GetSubdirectories(folderPath).Where(s => CanShowFolder(s)).ToList();

            folderSize.ItemsCount = (folderSize.ItemsCount + folders?.Count()) ?? 0;
            // Adding total for each folder
            foreach (var folder in folders)
            {
                // An unreadable subfolder is logged with its permissions and marks this folder's
                // summary as an error. The caller then adds no entry for this folder, though its
                // files are already in the tree.
                if (folder.IsError)
                {
                    if (ActionType == ActionType.Inventory)
                    {
                        var dependentPackageInfo = SourceExplorer.SelectedResources.FirstOrDefault(s => s.Name == folder.Name);
                        if (dependentPackageInfo != null)
                            dependentPackageInfo.IsError = true;
                    }
                    folderSize.IsError = folder.IsError;
                    LogError(folder.Name, folder.ErrorMessage, SharePointSiteObject.FileSystemFolder, folder.ToBuiltIn(), null, GetPermissionsInfo(fileOrFolderPermission, null, folder.ToBuiltIn()));
                }
                else
                {
                    try
                    {
                        var folderUniqueId = Convert.ToString(Guid.NewGuid());
                        var fname = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? folder.Name.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection?.SPVersion??_importCopyOptionsMessage.SPVersion) : folder.Name, "vti_",
                                                                                        !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                        // The recursion passes the original path, not the cleaned one. For
                        // example, "Docs" then "Sub" gives the child the path "Docs/Sub".
                        var folderUrlSize = IterateFileSystemFolders(folder.FullName,
                            parentFolderUrl + "/" + folder.Name, folderUniqueId);
                        if (!folderUrlSize.IsError)
                            _fileSystemTree.Add(new SKFileSystemTree()
                            {
                                FullUrl = folder.FullName,
                                Url = "" + "/" + folderUrlPath + "/" + fname,
                                AbsoluteUrl = "" + "/" + parentFolderUrl + "/" + folder.Name,
                                IsHidden = ((folder.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden),
                                Name = fname,
                                NameWithOutExtension = folder.Name,
                                SourceItemTitle = folder.Name,
                                Type = SharePointSiteObject.FileSystemFolder,
                                ID = folderUniqueId,
                                ParentId = parentId,
                                Created = Convert.ToString(folder.CreationTime),
                                Modified = Convert.ToString(folder.LastWriteTime),

                                ItemsCount = (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderUrlSize.ItemsCount : 0),
                                FolderSize = (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderUrlSize.FolderSize : 0)
                            });
                        folderSize.FolderSize += (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderUrlSize.FolderSize : 0);
                        folderSize.ItemsCount += (ActionType == ActionType.Inventory || ActionType == ActionType.PreCheck ? folderUrlSize.ItemsCount : 0);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                        LogError(folder.Name, ex.Message, SharePointSiteObject.FileSystemFolder, folder.ToBuiltIn());
                    }
                }
            }
            return folderSize;
        }

        /// <summary>
        /// System files are always excluded. When hidden files are included, the first clause is
        /// covered by the second, so any file without the System attribute is shown. For example, a
        /// file that is only Hidden is shown, while a file that is Hidden and System never is.
        /// </summary>
        private bool CanShowFile(ZlpFileInfo zlpFileInfo)
        {
            if (CanIncludeHiddenFiles())
            {
                return (zlpFileInfo.Attributes & FileAttributes.Hidden) != 0 && (zlpFileInfo.Attributes & FileAttributes.System) == 0
                    || (zlpFileInfo.Attributes & FileAttributes.System) == 0;
            }
            else
                return (zlpFileInfo.Attributes & FileAttributes.Hidden) == 0 && (zlpFileInfo.Attributes & FileAttributes.System) == 0;
        }

        /// <summary>
        /// Applies the same attribute rule as `CanShowFile`, but to folders.
        /// </summary>
        private bool CanShowFolder(ZlpDirectoryInfo zlpFolderInfo)
        {
            if (CanIncludeHiddenFiles())
            {
                return (zlpFolderInfo.Attributes & FileAttributes.Hidden) != 0 && (zlpFolderInfo.Attributes & FileAttributes.System) == 0
                    || (zlpFolderInfo.Attributes & FileAttributes.System) == 0;
            }
            else
                return (zlpFolderInfo.Attributes & FileAttributes.Hidden) == 0 && (zlpFolderInfo.Attributes & FileAttributes.System) == 0;
        }

        /// <summary>
        /// Migrations and both checks read the checkbox of the last property template dialog, which
        /// is false when no dialog has been made. Inventories read the choice from the inventory
        /// dialog. Any other action type excludes hidden items.
        /// </summary>
        bool CanIncludeHiddenFiles()
        {
            switch (ActionType)
            {
                case ActionType.Migration:
                case ActionType.PreCheck:
                case ActionType.PostMigrationCheck:
                    return _propertyTemplateDialog != null ? _propertyTemplateDialog.CanIncludeHiddenFiles : false;
                case ActionType.Inventory:
                    return _canIncludeHiddenFiles;
            }
            return false;
        }

        /// <summary>
        /// During a migration, a failure becomes an Error `TransferredItem` sent as `RawSave`, with
        /// the report id or an empty GUID when no report exists, and its source path is taken from
        /// the folder or else the file. For every other action it becomes an Error `InventoryItem`
        /// tagged `FileSystemPathError`, filled with the path, size and dates of whichever of
        /// folder or file was given.
        /// </summary>
        private void LogError(string itemName, string errorMessage, SharePointSiteObject spObject, DirectoryInfo folder = null, FileInfo file = null, Tuple<string, bool> permissionsInfo = null)
        {
            if (ActionType == ActionType.Migration)
            {

                var singleItem = new TransferredItem
                {
                    Date = DateTime.Now,
                    Action = MigrateAction.Fail,
                    Type = spObject.ToString(),
                    Details = errorMessage,
                    Title = itemName,
                    Status = ItemMigrationStatus.Error,
                    SPObject = spObject,
                    PreCheckPriority = PreCheckItemPriority.NotSupported,
                    SourcePath = folder != null ? folder.FullName : file.FullName
                };
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = singleItem, ReportId = MigrationConfig.Report?.Id ?? Guid.Empty, SaveMode = SaveMode.RawSave });
            }
            else
            {
                var tags = new List<WarningOrErrorTag>()
                {
                WarningOrErrorTag.FileSystemPathError
                };



                InventoryItem inventoryItem = new InventoryItem
                {
                    Name = itemName,
                    SessionId = MigrationConfig.Report?.Id ?? Guid.Empty,
                    Type = spObject == SharePointSiteObject.FileSystemFolder ? SKFileSystemObjectType.Folder
                                                    : SKFileSystemObjectType.File,
                    NoOfFiles = 0,
                    Status = ItemMigrationStatus.Error,
                    Tags = tags
                };
                // Permission text is attached only when at least one rule was not inherited.
                if (permissionsInfo != null && permissionsInfo.Item2)
                {
                    inventoryItem.PermissionInfo = permissionsInfo.Item1.Trim("\n", false);
                    inventoryItem.HasUniquePermissions = true;
                }
                if (spObject == SharePointSiteObject.FileSystemFolder)
                {
                    if (folder != null)
                    {
                        inventoryItem.Name = folder.Name;
                        inventoryItem.PathLength = folder.FullName.Length;
                        inventoryItem.FullPath = folder.FullName;
                        inventoryItem.Created = Convert.ToString(folder.CreationTime);
                        inventoryItem.Modified = Convert.ToString(folder.LastWriteTime);
                    }
                }
                else
                {
                    if (file != null)
                    {
                        inventoryItem.Extention = file.Extension;
                        inventoryItem.Size = Convert.ToDouble(file.Length);
                        inventoryItem.PathLength = file.FullName.Length;
                        inventoryItem.FullPath = file.FullName;
                        inventoryItem.Created = Convert.ToString(file.CreationTime);
                        inventoryItem.Modified = Convert.ToString(file.LastWriteTime);
                    }
                }
                MigrationConfig.NotifyItemTransferred(inventoryItem);
            }
        }

        #endregion


        public void Handle(CloseDialogMessage message)
        {
            // Only close messages from this tab are handled. Other tabs' dialogs are left alone.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    // Clearing the report after the completion dialog closes makes the next run
                    // start with a new one.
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

        public void Handle(FetchListItemsMessage message)
        {
            // Only the right, target side opens a list's items here.
            if (message != null && message.ViewModelId == ViewModelId && message.ExplorerPosition == ExplorerPosition.RIGHT)
            {
                TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory), message.List, ExplorerPosition.RIGHT, ViewModelId);
                // The items explorer's busy state feeds `CanShowPropertyTemplateDialog`, so its
                // changes are relayed as well.
                TargetItemsExplorer.PropertyChanged += SourceExplorerEventReciever;
                TargetExplorerVisibility = Visibility.Collapsed;
                // The destination dropdown is locked while a list is open and unlocked again when
                // the site explorer returns.
                IsDestConnectionEnabled = false;
            }
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.RIGHT)
            {
                // Visibility is set back before the items explorer is cleared. The getter of
                // `CanShowPropertyTemplateDialog` reads the items explorer only while the site
                // explorer is collapsed.
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        public override void Handle(DraggedMessage message)
        {
            // Only a drop of the scheduler object onto this tab starts the flow, and only when the
            // property dialog may be shown.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.MigrationScheduler)
            {
                if (CanShowPropertyTemplateDialog)
                    CheckNotifications();
            }
        }

        public async void Handle(StartPostCheckMigrationMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                // Resets the completion state the same way as closing the completion dialog, then
                // reopens the property dialog for a post-migration check.
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                // The flag stays set for the whole awaited dialog and run, so
                // `ShowPropertyTemplateDialog` carries over the previous replacement text.
                IsAutoPostMigration = true;
                await ShowPropertyTemplateDialog(ActionType.PostMigrationCheck);
                IsAutoPostMigration = false;
            }
        }

    }
}

/*
 * Builds and runs one Alfresco-to-SharePoint copy screen, tying every piece to its ViewModelId.
 * Picking an Alfresco connection creates the source explorer; picking a SharePoint connection
 * creates the target explorer; opening a list on the right (FetchListItemsMessage) swaps in its
 * items explorer. The screen can copy only once CanShowPropertyTemplateDialog holds, so the
 * explorer setters and the source explorer's changes keep raising it. A copy runs
 * ShowPropertyTemplateDialog, then StartMigrate, which writes the history record at the start and
 * the end. Around the migrator call, StartMigrate also starts a listening task, then ends it with
 * FinishAddItems. The shared MigrationConfig and the options the dialog returned are read by
 * StartMigrate and CancelIfRequested during the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Alfresco.Services.Http;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.AlfrescoExplorer;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoConnectionDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PropertyTemplateDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Copies Alfresco content into a SharePoint list: the Alfresco explorer (source connection
    /// picker) on one side, the SharePoint sites and lists and the opened list's items on the other.
    /// A drop onto the opened list (or the copy dialog) asks the Alfresco copy options
    /// (AlfrescoPropertyTemplateDialog), then the run goes through Services IAlfrescoContentMigrator:
    /// folders and files (with versions) into the list's folder, or a data list's entries as items.
    /// </summary>
    public class AlfrescoToSPContentViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>
    {
        /// <summary>
        /// Kept only to build the Alfresco add-connection area when the Alfresco picker first asks
        /// for a new connection.
        /// </summary>
        private readonly IAlfrescoConnectionManager _alfrescoConnectionManager;
        private readonly ITemporaryAlfrescoConnectionManager _temporaryAlfrescoConnectionManager;
        private AlfrescoConnectionDropdownViewModel alfrescoConnectionExplorer;
        private AlfrescoConnectionDialogViewModel alfrescoConnectionDialogViewModel;
        private Visibility alfrescoConnectionDialogVisibility = Visibility.Collapsed;
        private AlfrescoExplorerViewModel sourceExplorer;
        private ResourceExplorerViewModel targetExplorer;
        private ListItemExplorerViewModel targetItemsExplorer;
        private Visibility targetExplorerVisibility = Visibility.Visible;
        private Connection targetConnection;
        /// <summary>
        /// The dialog's Data on Ok: StartMigrate passes it to the migrator and CancelIfRequested
        /// reads its silent-mode behaviours; ReleaseMigrationResources clears it.
        /// </summary>
        private ContentMigrationTemplateMessage _cmTemplateMessage;
        /// <summary>
        /// The dialog's ExtraData on Ok; only the folder-and-file copy receives it, the data list
        /// copy does not.
        /// </summary>
        private ImportCopyOptionsMessage _importCopyOptionsMessage;

        public AlfrescoToSPContentViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase, IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager, IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, IAlfrescoConnectionManager alfrescoConnectionManager, ITemporaryAlfrescoConnectionManager temporaryAlfrescoConnectionManager)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // Each handler checks ViewModelId, so only messages for this screen are acted on.
            EventAggregator.Subscribe(this);
            _alfrescoConnectionManager = alfrescoConnectionManager;
            _temporaryAlfrescoConnectionManager = temporaryAlfrescoConnectionManager;
            MigrationConfig.Notifier = this;
            // The screen and the shared config get the same module, so the report and the migrator
            // both see Alfresco.
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.Alfresco;
            // Both pickers carry this screen's ViewModelId, so the messages they publish come back
            // only to this screen; the ConnectionSelected handlers wired here are unwired in
            // ReleaseResources.
            AlfrescoConnectionExplorer = new AlfrescoConnectionDropdownViewModel(alfrescoConnectionManager, ConnectionLocator.Source, eventAggregator, ViewModelId, "Search Alfresco Site");
            AlfrescoConnectionExplorer.ConnectionSelected += SourceConnectionSelected;
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Destination, eventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
        }

        public override string DisplayName
        {
            get { return "Alfresco Content to SharePoint"; }
            // Assignments are ignored, so the tab title stays fixed.
            set { }
        }

        #region Bound properties

        public AlfrescoConnectionDropdownViewModel AlfrescoConnectionExplorer
        {
            get { return alfrescoConnectionExplorer; }
            set { alfrescoConnectionExplorer = value; NotifyOfPropertyChange(() => AlfrescoConnectionExplorer); }
        }

        /// <summary>The add-connection area of the Alfresco picker.</summary>
        public AlfrescoConnectionDialogViewModel AlfrescoConnectionDialogViewModel
        {
            get { return alfrescoConnectionDialogViewModel; }
            set { alfrescoConnectionDialogViewModel = value; NotifyOfPropertyChange(() => AlfrescoConnectionDialogViewModel); }
        }

        public Visibility AlfrescoConnectionDialogVisibility
        {
            get { return alfrescoConnectionDialogVisibility; }
            set { alfrescoConnectionDialogVisibility = value; NotifyOfPropertyChange(() => AlfrescoConnectionDialogVisibility); }
        }

        public AlfrescoExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                // This setter and the other explorer and visibility setters raise
                // CanShowPropertyTemplateDialog too, because the copy guard reads each of them.
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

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

        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return targetItemsExplorer; }
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        /// <summary>Collapsed while a target list is open (its items show instead).</summary>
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

        /// <summary>The target connection; an accepted one gets a new target explorer.</summary>
        public Connection TargetConnection
        {
            get { return targetConnection; }
            set
            {
                // A null connection, or one still marked IsNew, is ignored, and the current target
                // explorer stays.
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    // The explorer's loader reads children through the targetConnection field; the
                    // explorer sits on the right, which is the side FetchListItemsMessage and
                    // SwitchToResourceExplorerMessage are filtered to.
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, node => ResourceExplorerBase.LoadChildren(node, targetConnection, true), targetConnection.SiteUrl,
                        EventAggregator, targetConnection, ResourceExplorerType.Computer, ExplorerPosition.Right, ViewModelId);
                }
            }
        }

        #endregion

        #region Connections

        private void SourceConnectionSelected(object sender, EventArgs e)
        {
            var connection = AlfrescoConnectionExplorer.Connection;
            // Connections picked during a run, or still marked new or empty, are ignored, so a
            // running copy keeps its source.
            if (MigrationStatus == MigrationStatus.InProgress || connection == null || connection.IsNew)
                return;
            // The old explorer is detached first, so it no longer raises the copy guard after it
            // is replaced.
            if (SourceExplorer != null)
                SourceExplorer.PropertyChanged -= SourceExplorerChanged;
            // The run and the explorer use the chosen repository; the explorer logs in and lists its top.
            MigrationConfig.AlfrescoConnection = connection;
            SourceExplorer = new AlfrescoExplorerViewModel(EventAggregator, connection, ViewModelId, MigrationConfig, Scope.Resolve<IHttpService>());
            SourceExplorer.PropertyChanged += SourceExplorerChanged;
        }

        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            // As with the source, a running copy keeps its target; ResetConnectionFormDigest runs
            // before the new connection is taken.
            if (MigrationStatus == MigrationStatus.InProgress || TargetConnectionExplorer.Connection == null)
                return;
            ResetConnectionFormDigest();
            // The value from ModelConverter.Clone goes to both the run's config and
            // TargetConnection, whose setter builds the new target explorer.
            MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
        }

        private void SourceExplorerChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change in the source explorer (selection, level) can change whether a copy is
            // possible.
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
        }

        /// <summary>The Alfresco picker asked for a new connection: its add area is shown; other pickers' requests go to the base screen.</summary>
        public override void Handle(AddConnectionMessage message)
        {
            // Messages from other screens are dropped before any type check.
            if (message == null || message.ViewModelId != ViewModelId)
                return;
            // Only the Alfresco type is handled here; SharePoint picker requests use the base
            // screen's add-connection area.
            if (message.ConnectionType != ConnectionType.Alfresco)
            {
                base.Handle(message);
                return;
            }
            // The area is created once and then reused; later requests only show it again.
            if (AlfrescoConnectionDialogViewModel == null)
            {
                AlfrescoConnectionDialogViewModel = new AlfrescoConnectionDialogViewModel(EventAggregator, _alfrescoConnectionManager, _temporaryAlfrescoConnectionManager, ViewModelId, MigrationBaseFactory)
                {
                    ConnectionLocator = ConnectionLocator.Source
                };
                // Made after the message went out, so it is handed the message itself.
                AlfrescoConnectionDialogViewModel.Handle(message);
            }
            // Hidden again when a CloseDialogMessage names AlfrescoConnectionDialogViewModel.
            AlfrescoConnectionDialogVisibility = Visibility.Visible;
        }

        #endregion

        #region Copy

        /// <summary>Something is selected in the Alfresco explorer (nodes, or a data list's entries) and a target list is open, with no run going.</summary>
        public bool CanShowPropertyTemplateDialog => SourceExplorer != null
            && (SourceExplorer.IsDataListLevel ? SourceExplorer.SelectedResources?.Count > 0 : SourceExplorer.SelectedNodes?.Count > 0)
            && TargetItemsExplorer != null && TargetExplorer?.SelectedResource != null && !IsMigrationInProgress;

        /// <summary>Where the copy goes: the folder opened in the target list, else the list's root folder (absolute URLs).</summary>
        private string DestFolderUrl => string.IsNullOrEmpty(TargetItemsExplorer.CurrentFolderUrl)
            ? TargetItemsExplorer.SiteUrl.TrimEnd('/') + "/" + TargetItemsExplorer.CurrentList?.Url : TargetItemsExplorer.FolderUrl;

        /// <summary>Asks the Alfresco copy options and mappings for the selection, then copies it into the open list.</summary>
        public async void ShowPropertyTemplateDialog()
        {
            // The guard is checked again because a drop calls this too; a declined low disk space
            // warning stops here.
            if (!CanShowPropertyTemplateDialog || !await CheckAndShowLowDiskSpaceWarningDialog())
                return;
            try
            {
                // IsBusy is reset in finally, whether the dialog is cancelled, the copy ends or an
                // exception is thrown.
                IsBusy = true;
                ActionType = ActionType.Migrate;
                MigrationConfig.ActionType = ActionType;
                var connection = MigrationConfig.AlfrescoConnection;
                // The selected library or data list node, else the node the explorer is in; with
                // neither, the source list ID is "-root-" and its name is null.
                var listNode = SourceExplorer.SelectedListNode ?? SourceExplorer.CurrentItem;
                var inputPackage = new ContentMigrationInputPackage
                {
                    TargetConnection = TargetConnection,
                    TargetList = TargetExplorer.SelectedResource.Resource,
                    // The saved mappings are kept per source list (the repository and the library or data list node) and target list.
                    SourceList = new Resource(SharePointSiteObject.List) { SiteUrl = connection.SiteUrl, ID = listNode?.Id ?? "-root-", Name = listNode?.Name }
                };
                // The destination web URL gets one trailing slash: "site/a" becomes "site/a/", and
                // "site/a/" stays as it is.
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                // The two flags are opposite: content options for folders and files, data list
                // options when a data list is open; the aspect names and properties feed the
                // mappings.
                var dialog = new AlfrescoPropertyTemplateDialogViewModel(MigrationBaseFactory, EventAggregator, inputPackage, ViewModelId, MigrationModule.Alfresco,
                    SourceExplorer.AlfrescoService, !SourceExplorer.IsDataListLevel, SourceExplorer.IsDataListLevel, SourceExplorer.AspectNames, SourceExplorer.AspectProperties)
                {
                    DestFolderUrl = DestFolderUrl
                };
                // Only Ok starts the copy; any other result leaves the screen unchanged and the
                // stored options as they were.
                var dialogResult = await DialogManager.ShowModalPopup(dialog, this);
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                    _importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
                    await StartMigrate();
                }
            }
            catch (Exception ex)
            {
                // StartMigrate catches its own run errors, so this mostly logs failures from
                // preparing or showing the dialog.
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the copy: the selected folders and files (the explorer's current path is the source
        /// folder), or the selected data list entries (by their node ids), into the open list.
        /// </summary>
        private async Task StartMigrate()
        {
            try
            {
                // PrepareForMigration runs first; the source picker stays disabled until the
                // finally block enables it again.
                PrepareForMigration();
                IsSrcConnectionEnabled = false;
                var connection = MigrationConfig.AlfrescoConnection;
                MigrationConfig.MigrationModule = MigrationModule.Alfresco;
                MigrationConfig.DestinationConnection = TargetConnection;
                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, SourceExplorer.SiteName ?? "Alfresco", "");
                // Template and site template mappings are cleared, so this run carries none.
                MigrationConfig.Template = null;
                MigrationConfig.SiteTemplateMappings = null;
                // The config gets both the token and its source, so the migrator can see the
                // cancellation and CancelIfRequested can trigger it.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                MigrationConfig.InitializeReport(MigrationSessionType.Import);
                MigrationConfig.IsTurbo = false;
                // The history record is written before any item moves, which gives the report its
                // Id for the update at the end.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Begin });
                await SetRootSiteUrl();

                var destList = TargetExplorer.SelectedResource.Resource;
                // Each aspect property becomes a source field: Id as internal name, Title as
                // display name and title, its Alfresco data type mapped to a SharePoint field
                // type; no aspect properties gives an empty list.
                var srcFields = (SourceExplorer.AspectProperties ?? new List<Alfresco.Models.Property>()).Select(p => new SKField
                {
                    InternalName = p.Id,
                    DisplayName = p.Title,
                    Title = p.Title,
                    FieldTypeKind = Alfresco.Constant.GetSPFieldTypeByAlfrescoType(p.DataType)
                }).ToList();

                // The listener starts before the migrator, so it can take the items the run adds
                // to the config.
                BlockingCollectionHandle = Task.Run(StartListening);
                // The migrator is disposed as soon as its call returns or throws.
                using (var migrator = MigrationBaseFactory.GetInstance<IAlfrescoContentMigrator>())
                {
                    if (SourceExplorer.IsDataListLevel)
                    {
                        // Each selected data list row's "Item Id" column, as a string, names an
                        // entry to copy.
                        var itemIds = SourceExplorer.SelectedResources.Select(r => Convert.ToString(r["Item Id"])).ToList();
                        var dataList = SourceExplorer.CurrentItem;
                        await migrator.StartAlfrescoListItemsMigration(itemIds, connection, _cmTemplateMessage, destList, DestFolderUrl, connection.SiteUrl,
                            dataList?.Name, srcFields, dataList?.GetFieldValue("dataListItemType", dataList?.NodeType));
                    }
                    else
                    {
                        // Selected nodes are copied from the explorer's current path
                        // (ActiveParent) into DestFolderUrl.
                        await migrator.StartAlfrescoContentMigration(SourceExplorer.SelectedNodes.Select(n => n.Node).ToList(), connection, SourceExplorer.ActiveParent, _cmTemplateMessage,
                            destList, DestFolderUrl, _importCopyOptionsMessage, connection.SiteUrl, SourceExplorer.SiteName, srcFields);
                    }
                }
                // Adding is closed first and then the listener is awaited, so it finishes the
                // queued items before the status is set; each catch does the same.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                // Completed is set first; SetMigrationStatusFromConfig then sets the final status
                // from the config.
                MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                // A cancellation, whether by the user or by CancelIfRequested, ends here rather
                // than in the general catch.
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
                // The end record is saved on every path, including cancel and failure, so the
                // history always gets the final status.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.End });
                NotifyMigrationCompleted();
                IsSrcConnectionEnabled = true;
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // The open list is reloaded so the copied items show; it is skipped if the list
                // was closed during the run.
                if (TargetItemsExplorer != null)
                    await TargetItemsExplorer.RefreshCollection();
                // The completion dialog opens last; closing it clears the report and the
                // cancelling flag in Handle(CloseDialogMessage).
                ShowMigrationCompletionDialog(ActionType, false);
            }
        }

        /// <summary>The run's history record: saved at the start, updated at the end; a failed write is only logged.</summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                // At the start the module and the screen's ViewModelId are set on the report, and
                // it becomes the current session.
                if (e.SaveMode == SaveMode.Begin)
                {
                    e.Report.Module = MigrationModule.Alfresco;
                    e.Report.CorrelationId = ViewModelId;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // Low disk space wins over the status the run set, and the report is saved as
                    // InsufficientSpace.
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

        /// <summary>Cancels the run once when an error (or warning) meets a Terminate behaviour of the copy options.</summary>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            // For example, a Failed status with ErrorBehaviour Terminate cancels; any other status
            // is checked against WarningBehaviour instead.
            var behaviour = _cmTemplateMessage?.SilentModeActionBehaviour;
            if (behaviour != null && (status == ItemMigrationStatus.Failed ? behaviour.ErrorBehaviour == ErrorBehaviour.Terminate : behaviour.WarningBehaviour == WarningBehaviour.Terminate)
                && !IsCancelledByBehaviour)
            {
                CancelSource.Cancel();
                IsCancelledByBehaviour = IsCancellationInProgress = true;
            }
        }

        #endregion

        #region Messages

        public void Handle(CloseDialogMessage message)
        {
            if (message == null || message.ViewModelId != ViewModelId)
                return;
            // Each closing dialog hides only its own area; other dialog types are ignored.
            if (message.DialogType == typeof(AddConnectionDialogViewModel))
                AddConnectionDialogVisibility = Visibility.Collapsed;
            else if (message.DialogType == typeof(AlfrescoConnectionDialogViewModel))
                AlfrescoConnectionDialogVisibility = Visibility.Collapsed;
            else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
            {
                // After the completion dialog the screen is ready again: the report is dropped and
                // the cancelling flag is cleared.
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

        /// <summary>A target list was opened: its items show and the target connection is locked until the explorer comes back.</summary>
        public void Handle(FetchListItemsMessage message)
        {
            // Only lists opened on the right (the target side) count; a list opened elsewhere is
            // ignored.
            if (message == null || message.ViewModelId != ViewModelId || message.ExplorerPosition != ExplorerPosition.Right)
                return;
            // The items explorer reads through the target explorer's connection at the list's own
            // web, which can differ from the connection's site.
            TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator,
                SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory), message.List, ExplorerPosition.Right, ViewModelId);
            TargetExplorerVisibility = Visibility.Collapsed;
            // The target picker is locked so the open list cannot belong to another connection.
            IsDestConnectionEnabled = false;
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Right)
            {
                // The resource explorer shows again and the target picker is unlocked.
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The list left is no longer where a copy goes.
                TargetItemsExplorer = null;
            }
        }

        /// <summary>A drop onto the open list's items copies the Alfresco selection, as the copy dialog does.</summary>
        public override void Handle(DraggedMessage message)
        {
            // Only drops onto list items count, and only when the copy guard holds; other drops
            // and other screens are ignored.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.SPListItem && CanShowPropertyTemplateDialog)
                ShowPropertyTemplateDialog();
        }

        #endregion

        protected override void ReleaseResources()
        {
            // Handlers are detached before the explorers are dropped, so no event calls back into
            // this screen after release.
            if (SourceExplorer != null)
                SourceExplorer.PropertyChanged -= SourceExplorerChanged;
            SourceExplorer = null;
            TargetExplorer = null;
            TargetItemsExplorer = null;
            if (AlfrescoConnectionExplorer != null)
                AlfrescoConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
            if (TargetConnectionExplorer != null)
                TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
            base.ReleaseResources();
        }

        protected override void ReleaseMigrationResources()
        {
            // The copy options are dropped, so the next copy has to ask for them again.
            _cmTemplateMessage = null;
            _importCopyOptionsMessage = null;
            base.ReleaseMigrationResources();
        }
    }
}

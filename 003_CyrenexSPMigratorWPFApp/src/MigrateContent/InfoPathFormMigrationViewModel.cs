/*
 * Drives a WPF screen that migrates InfoPath forms between two SharePoint connections. It can move
 * whole document libraries picked in tree explorers, or single list items picked in item panes.
 * Dropdown selection events clone the chosen connection, store it in the shared MigrationConfig
 * and rebuild that side's resource explorer. A FetchListItemsMessage collapses an explorer and
 * shows an item pane in its place, and a SwitchToResourceExplorerMessage brings the tree back.
 * CanCopy is re-raised whenever an explorer, pane or visibility changes, and it gates both button
 * and drag-drop starts. StartInfoPathFormsMigrationAsync fills MigrationConfig, saves a start
 * report, runs the migrator while a background listener drains queued items, then saves the end
 * report and shows the completion dialog.
 */
using Autofac;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Every message handler below first compares the message's ViewModelId with this screen's own,
    /// so several migration screens can share one event aggregator without reacting to each other's
    /// messages.
    /// </summary>
    public class InfoPathFormMigrationViewModel :
         MigrationBaseScreen,
         IHandle<SwitchToResourceExplorerMessage>,
         IHandle<FetchListItemsMessage>,
         IHandle<CloseDialogMessage>,
         IHandle<ResourceExplorerNodeTypeMessage>
    {
        private ResourceExplorerViewModel sourceExplorer;
        /// <summary>
        /// Tree of the source site's resources, replaced with a new instance each time
        /// SourceConnection accepts a value; its selection feeds the library-level migration and
        /// the CanCopy check.
        /// </summary>
        public ResourceExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
            }
        }

        private ResourceExplorerViewModel targetExplorer;
        /// <summary>
        /// Tree of the target site's resources, rebuilt whenever TargetConnection accepts a value;
        /// it is refreshed after every library-level run.
        /// </summary>
        public ResourceExplorerViewModel TargetExplorer
        {
            get { return targetExplorer; }
            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
            }
        }

        private ListItemExplorerViewModel sourceItemsExplorer;
        /// <summary>
        /// Item pane for one source list, created by the FetchListItemsMessage handler; its
        /// selected rows supply the item IDs for the item-level migration.
        /// </summary>
        public ListItemExplorerViewModel SourceItemsExplorer
        {
            get { return sourceItemsExplorer; }
            set
            {
                sourceItemsExplorer = value;
                NotifyOfPropertyChange(() => SourceItemsExplorer);
            }
        }

        private ListItemExplorerViewModel targetItemsExplorer;
        /// <summary>
        /// Item pane for one target list, created by the FetchListItemsMessage handler; its
        /// CurrentList is the destination of the item-level migration.
        /// </summary>
        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return targetItemsExplorer; }
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
            }
        }

        private Visibility sourceExplorerVisibility;
        /// <summary>
        /// Collapsed means the source side is showing SourceItemsExplorer instead of the tree, and
        /// that state picks the item-level path in StartInfoPathFormsMigrationAsync. CanCopy is
        /// re-raised because CanEnableCopyBtn requires both sides to have the same visibility.
        /// </summary>
        public Visibility SourceExplorerVisibility
        {
            get { return sourceExplorerVisibility; }
            set
            {
                sourceExplorerVisibility = value;
                NotifyOfPropertyChange(() => SourceExplorerVisibility);
                NotifyOfPropertyChange(() => CanCopy);
            }
        }

        private Visibility targetExplorerVisibility;
        /// <summary>
        /// Collapsed means the target side is showing TargetItemsExplorer; CanCopy is re-raised
        /// because a mismatch with the source visibility disables copying.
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

        private Connection sourceConnection;
        public Connection SourceConnection
        {
            get { return sourceConnection; }
            set
            {
                // A null or IsNew connection is ignored entirely, so the previous connection and
                // explorer stay in place.
                if (value != null && !value.IsNew)
                {
                    sourceConnection = value;
                    // The loader lambda reads the sourceConnection field each time children load,
                    // so it always uses the connection currently held by the field.
                    // Multi-selection lets several libraries be migrated in one run.
                    SourceExplorer = new ResourceExplorerViewModel(
                                       MigrationBaseFactory, input =>
                                                                 this.ResourceExplorerBase.LoadChildren(input,
                                                                                                   sourceConnection, true), SourceConnection.SiteUrl,
                                       EventAggregator, SourceConnection, ResourceExplorerType.MigratationExplorer,
                                       ExplorerPosition.Source, this.ViewModelId)
                    { AllowMultiResourceSelection = true };
                    // Any property change on the source tree, such as a selection or error change,
                    // re-evaluates CanCopy.
                    SourceExplorer.PropertyChanged += SourceExplorer_PropertyChanged;
                    NotifyOfPropertyChange(() => SourceConnection);
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }
        private Connection targetConnection;
        public Connection TargetConnection
        {
            get { return targetConnection; }
            set
            {
                // Same acceptance rule as the source side: null or IsNew values are dropped
                // without any notification.
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    TargetExplorer = new ResourceExplorerViewModel(
                                       MigrationBaseFactory, input =>
                                                                 this.ResourceExplorerBase.LoadChildren(input,
                                                                                                   targetConnection, true), targetConnection.SiteUrl,
                                       EventAggregator, targetConnection, ResourceExplorerType.MigratationExplorer,
                                       ExplorerPosition.Target, this.ViewModelId);
                    // Any property change on the target tree re-evaluates CanCopy.
                    TargetExplorer.PropertyChanged += TargetExplorer_PropertyChanged;
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }        

        /// <summary>
        /// The getter also sets TabToolTip as a side effect. For example, site names "A" and "B"
        /// give "A - B", and the tooltip becomes the SiteContentMigration constant, a CR-LF, then
        /// "A - B". A side with no connection falls back to Constant.Source or Constant.Target.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var sourceTitle = SourceConnection == null ? Constant.Source : SourceConnection.SiteName;
                var targetTitle = TargetConnection == null ? Constant.Target : TargetConnection.SiteName;
                var migrationString = string.Format(
                    "{0} - {1}", sourceTitle, targetTitle);
                TabToolTip = string.Format("{0}\r\n{1}", SKConstant.SiteContentMigration, migrationString);
                return migrationString;
            }
        }

        private bool isMigrationInProgress;
        public override bool IsMigrationInProgress
        {
            get { return isMigrationInProgress; }
            set
            {
                isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
            }
        }

        /// <summary>
        /// Holds the connections and item-pane lists captured by
        /// PrepareContentMigrationInputPackage; ReleaseMigrationResources sets it back to null.
        /// </summary>
        private ContentMigrationInputPackage _contentMigrationInputPackage { get; set; }

        private bool canShowSwapOption;
        /// <summary>
        /// True only while both connection dropdowns are enabled, that is, while both sides show
        /// resource trees rather than item panes; the two explorer-switch handlers recompute it.
        /// </summary>
        public bool CanShowSwapOption
        {
            get { return canShowSwapOption; }
            set
            {
                canShowSwapOption = value;
                NotifyOfPropertyChange(() => CanShowSwapOption);
            }
        }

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

        /// <summary>
        /// The constructor subscribes to the aggregator first, so messages published during setup
        /// reach the handlers. Both visibilities start as Visible, which satisfies the
        /// equal-visibility rule in CanEnableCopyBtn.
        /// </summary>
        public InfoPathFormMigrationViewModel(ILifetimeScope scope,
                                                         IResourceExplorerBase resourceExplorerBase,
                                                         IConnectionManager connectionsManager,
                                                         ITemporaryConnectionManager temporaryConnectionManager,
                                                         IMigrationHistoryManager historyManager, IMetroDialogManager dialogManager, IEventAggregator eventAggregator)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, historyManager, eventAggregator, resourceExplorerBase)
        {                      
            EventAggregator.Subscribe(this);
            this.TargetExplorerVisibility = Visibility.Visible;
            this.SourceExplorerVisibility = Visibility.Visible;         

            // The chained assignment gives the shared config and this screen the same
            // InfoPathForms module.
            MigrationConfig.MigrationModule = this.MigrationModule = MigrationModule.InfoPathForms;

            // Both dropdowns get this screen's ViewModelId, so the messages they publish route
            // back to this screen's handlers.
            SourceConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Source,
                                                                                 EventAggregator, ViewModelId);
            SourceConnectionExplorer.ConnectionSelected += SourceConnectionSelected;
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Target,
                                                                       EventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
            this.CanShowSwapOption = true;
        }
        /// <summary>
        /// Clears the current explorers' data and detaches this screen's handlers before dropping
        /// the references, so those explorers and panes no longer call back into this screen. The
        /// base cleanup runs last.
        /// </summary>
        protected override void ReleaseResources()
        {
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
            SourceExplorer = TargetExplorer = null;

            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = TargetItemsExplorer.BindedItems = null;
                TargetItemsExplorer.PropertyChanged -= TargetItemsExplorerEventReciever;
            }
            if (SourceItemsExplorer != null)
            {
                SourceItemsExplorer.RawItems = SourceItemsExplorer.BindedItems = null;
                SourceItemsExplorer.PropertyChanged -= SourceItemsExplorerEventReciever;
            }
            SourceItemsExplorer = TargetItemsExplorer = null;

            if (SourceConnectionExplorer != null) SourceConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
            if (TargetConnectionExplorer != null) TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;

            base.ReleaseResources();
        }
        /// <summary>
        /// Drops the per-run mappings and the input package, then lets the base clear its own
        /// migration state.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {           
            PeopleOrGroupMappings = null;
            PermisssionLevelMappings = null;
            _contentMigrationInputPackage = null;
            base.ReleaseMigrationResources();
        }
        /// <summary>
        /// Runs only when both dropdowns hold a connection and the source is not SharePoint 2010.
        /// The original source is kept in temp before being overwritten, and each side receives a
        /// clone of the other. IsBusy is cleared in finally, so it resets even if a Clone call
        /// throws.
        /// </summary>
        public void SwapConnections()
        {
            if(SourceConnectionExplorer.Connection != null && TargetConnectionExplorer.Connection != null
                && SourceConnectionExplorer.Connection.SPVersion != SharePointVersion.SharePoint2010)
            {
                try
                {
                    IsBusy = true;
                    var temp = SourceConnectionExplorer.Connection;
                    SourceConnectionExplorer.Connection = TargetConnectionExplorer.Connection.Clone();
                    TargetConnectionExplorer.Connection = temp.Clone();
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        void SourceExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);
        }

        void TargetExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);

        }        

        /// <summary>
        /// Ignored while a migration is in progress, so a running job's destination cannot change
        /// underneath it. The form digest is reset and re-requested before the new connection is
        /// stored.
        /// </summary>
        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus != MigrationStatus.InProgress &&
                     TargetConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                RequestForByPassFormDigest();
                // One clone is assigned both to MigrationConfig and to TargetConnection, so the
                // two refer to the same instance. The property setter then rebuilds
                // TargetExplorer.
                MigrationConfig.DestinationConnection = TargetConnection = TargetConnectionExplorer.Connection.Clone();                
                PeopleOrGroupMappings = null;
            }
        }
        /// <summary>
        /// Mirrors TargetConnectionSelected: it is skipped during a migration, resets the digest,
        /// stores a clone in SourceConnection (rebuilding SourceExplorer), records that same
        /// instance in MigrationConfig and clears PeopleOrGroupMappings.
        /// </summary>
        private void SourceConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus != MigrationStatus.InProgress && SourceConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                RequestForByPassFormDigest();
                SourceConnection = SourceConnectionExplorer.Connection.Clone();
                MigrationConfig.SourceConnection = SourceConnection;
                PeopleOrGroupMappings = null;
            }
        }
        /// <summary>
        /// The method is async void, so callers cannot await it; failures inside the try are
        /// handled by the catch blocks. If the low-disk check returns false, nothing runs at all.
        /// </summary>
        public async void StartInfoPathFormsMigrationAsync()
        {
            
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType.Migrate;
                    MigrationConfig.SourceConnection = SourceConnection;
                    MigrationConfig.DestinationConnection = TargetConnection;                    
                    // A trailing slash is added when missing. For example, ".../sites/a" becomes
                    // ".../sites/a/", while ".../sites/a/" is kept as is. The target web below is
                    // handled the same way.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(
                        SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl
                        : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(
                        TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl
                        : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;              
                    // Both the token and its source go into MigrationConfig, so code working from
                    // the config can observe cancellation or trigger it.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    MigrationConfig.InitializeReport();
                    await this.GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Start,ControlType = SharePointSiteObject.InfoPath});

                    await SetRootSiteUrl();

                    // The listener starts on a thread-pool task before the migrator runs, so items
                    // queued during the run are consumed while the run is still going.
                    BlockingCollectionHandle = Task.Run(() => StartListening());
                    if(SourceExplorerVisibility == Visibility.Collapsed)
                    {
                        // The item-level path is used when the source tree is collapsed. The ID
                        // column index comes from the first selected row's table and is applied to
                        // every row, so all selected rows must share that table. For example,
                        // index 0 with rows whose IDs are 4 and 9 gives the list "4", "9".
                        var srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                        var destViewId = TargetItemsExplorer.ViewDetail.ViewId;
                        var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                        // The migrator is disposed at the end of each run because of the using
                        // block.
                        using (var formDataMigrator = MigrationBaseFactory.GetInstance<ISKInfoPathFormDataMigrator>())
                        {
                           await formDataMigrator.StartInfoPathFormsDataMigration(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList(), SourceItemsExplorer.CurrentList, TargetItemsExplorer.CurrentList, this.SourceItemsExplorer.SiteUrl, this.TargetItemsExplorer.SiteUrl, TargetItemsExplorer.CurrentList.NodeType, srcViewId);
                        }
                    }
                    else
                    {
                        // Library-level path: every resource selected in the source tree is passed
                        // to the migrator, and CanEnableCopyBtn has already limited those to
                        // document libraries.
                        using (var formDataMigrator = MigrationBaseFactory.GetInstance<ISKInfoPathFormDataMigrator>())
                        {
                           await formDataMigrator.StartInfoPathLibrariesMigration(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList());
                        }   
                    }
                    
                    
                    // Signals that no more items will be added, then waits for the listener to
                    // drain what was queued before the final status is read from the config.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
                catch (OperationCanceledException)
                {
                    // The cancel and failure paths also call FinishAddItems and await the
                    // listener, so the background task finishes in every outcome.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                    MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                    MigrationStatus = MigrationStatus.Cancelled;
                    // When IsCancelledByBehaviour is set, CnvrtStartedToCancel is awaited after
                    // the status has been set to Cancelled.
                    if (IsCancelledByBehaviour)
                        await CnvrtStartedToCancel();
                }
                catch (Exception ex)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex, "");
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // This runs after success, cancellation and failure alike. It saves the end
                    // report, notifies completion, asks for recent sessions to refresh, and
                    // refreshes the target side that matches the mode.
                    await this.GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.End,
                        ControlType = SharePointSiteObject.InfoPath
                    });

                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    // The item pane refresh is awaited; the tree refresh is called without await.
                    if (SourceExplorerVisibility == Visibility.Collapsed)
                        await TargetItemsExplorer.RefreshCollection();
                    else
                        TargetExplorer.RefreshCollection();
                    ShowMigrationCompletionDialog(ActionType,false);
                    // CancelSource is disposed at the end of every run that passed the disk check.
                    CancelSource.Dispose();
                }
            }
        }        
        /// <summary>
        /// On Start, the report is tagged with MigrationModule.SiteContent and this screen's
        /// ViewModelId as correlation, saved, and its new Id is written onto MigrationConfig.Report
        /// so the End update targets the same record. On End, the update uses that Id. Exceptions
        /// are only logged, so a report failure never aborts or alters the migration itself.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.Start)
                {
                    e.Report.Module = MigrationModule.SiteContent;
                    e.Report.CorrelationId = ViewModelId;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    MigrationConfig.Report.Id = e.Report.Id;
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // When IsDataLow is set, the status becomes DestinationResourceExhausted,
                    // overwriting whatever status the run set, including Cancelled.
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.DestinationResourceExhausted;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }
        /// <summary>
        /// Captures the current connections and both item panes' lists; both item explorers must
        /// already exist.
        /// </summary>
        private void PrepareContentMigrationInputPackage()
        {
            _contentMigrationInputPackage = new ContentMigrationInputPackage
            {
                SourceConnetion = SourceConnection,
                TargetConnection = TargetConnection,
                SourceList = SourceItemsExplorer.CurrentList,
                TargetList = TargetItemsExplorer.CurrentList
            };
        }
        /// <summary>
        /// Computed on each read rather than stored, so every NotifyOfPropertyChange for CanCopy
        /// makes bindings re-evaluate CanEnableCopyBtn.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                return CanEnableCopyBtn();
            }
        }
        /// <summary>
        /// All of these must hold: no migration running, both trees present and free of errors,
        /// equal visibilities, at least one selected source resource, every selected resource a
        /// DocumentLibrary, and the item-level check passing. For example, two selected libraries
        /// with both sides visible give true; adding one non-library resource, or collapsing only
        /// one side, gives false.
        /// </summary>
        private bool CanEnableCopyBtn()
        {
            if (!IsMigrationInProgress && SourceExplorer != null && TargetExplorer != null &&
                SourceExplorerVisibility == TargetExplorerVisibility && !SourceExplorer.HasErrors &&
                !TargetExplorer.HasErrors && !SourceExplorer.SelectedResources.Any(s=> s.Resource.NodeType != SharePointSiteObject.DocumentLibrary) && SourceExplorer.SelectedResources.Count > 0 && CanEnableItemLevel())
                return true;
            return false;
        }        
        /// <summary>
        /// In tree mode there is nothing more to check. In item mode at least one row must be
        /// selected, and a missing pane does not block copying.
        /// </summary>
        private bool CanEnableItemLevel()
        {
            if (SourceExplorerVisibility == Visibility.Visible)
                return true;
            else
                return SourceItemsExplorer != null ? SourceItemsExplorer.SelectedItemsCount > 0 : true;
        }
        /// <summary>
        /// Restores the tree on the named side and re-enables its dropdown; the swap option returns
        /// only when both dropdowns are enabled again.
        /// </summary>
        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (this.ViewModelId == message.ViewModelId)
            {
                if (message.ExplorerPosition == ExplorerPosition.Source)
                {
                    this.SourceExplorerVisibility = Visibility.Visible;
                    IsSrcConnectionEnabled = true;
                }
                else
                {
                    this.TargetExplorerVisibility = Visibility.Visible;
                    IsDestConnectionEnabled = true;
                }
                CanShowSwapOption = IsSrcConnectionEnabled && IsDestConnectionEnabled;
            }
        }

        /// <summary>
        /// Builds an item pane for the message's list, using the side's current connection and the
        /// site URL carried by the message. It then collapses that side's tree and disables its
        /// dropdown, so the connection cannot change while the pane is open.
        /// </summary>
        public void Handle(FetchListItemsMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.ExplorerPosition == ExplorerPosition.Source)
                {
                    SourceItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(SourceExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                                                                        message.List, ExplorerPosition.Source, this.ViewModelId);
                    SourceItemsExplorer.PropertyChanged += SourceItemsExplorerEventReciever;
                    SourceExplorerVisibility = Visibility.Collapsed;

                    IsSrcConnectionEnabled = false;
                }
                else
                {
                    TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                                                                        message.List, ExplorerPosition.Target, this.ViewModelId);
                    TargetItemsExplorer.PropertyChanged += TargetItemsExplorerEventReciever;
                    TargetExplorerVisibility = Visibility.Collapsed;

                    IsDestConnectionEnabled = false;
                }
                CanShowSwapOption = IsSrcConnectionEnabled && IsDestConnectionEnabled;
            }
        }

        /// <summary>
        /// Re-raises CanCopy on any source pane change, which keeps the SelectedItemsCount check in
        /// CanEnableItemLevel current.
        /// </summary>
        private void SourceItemsExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);

        }

        /// <summary>
        /// Re-raises CanCopy on any target pane change.
        /// </summary>
        private void TargetItemsExplorerEventReciever(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);
        }

        /// <summary>
        /// The dialog type picks the cleanup. The add-connection dialog is unsubscribed from its
        /// aggregator and released. Closing the completion dialog clears the cancellation flag and
        /// discards MigrationConfig.Report. The failure dialog is released and hidden.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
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
        /// When a target connection exists, the node type from the message is forwarded on a
        /// background thread as a filter for this screen's target explorer. Without a target
        /// connection the message is dropped.
        /// </summary>
        public void Handle(ResourceExplorerNodeTypeMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (TargetConnection != null)
                {
                    var resourceExplorerFilteringMessage = new ResourceExplorerFilteringMessage
                    {
                        ExplorerPosition = ExplorerPosition.Target,
                        FilterByNodeType = message.NodeType,
                        ViewModelId = this.ViewModelId
                    };
                    EventAggregator.PublishOnBackgroundThread(resourceExplorerFilteringMessage);
                }
            }
        }

        /// <summary>
        /// A drop on the target side starts the forms migration, as the Migrate forms button does:
        /// libraries dropped on the target explorer, rows on its item pane.
        /// </summary>
        public override void Handle(DraggedMessage message)
        {
            // Only view or content-type links, document libraries and list items are accepted, and
            // only while CanCopy is true. This way a drop can never start a run that the copy
            // button would refuse.
            if (this.ViewModelId == message.ViewModelId
                && (message.SharePointSiteObject == SharePointSiteObject.ViewElementOrContentTypeLink
                    || message.SharePointSiteObject == SharePointSiteObject.DocumentLibrary
                    || message.SharePointSiteObject == SharePointSiteObject.SPListItem)
                && CanCopy)
            {
                // The call is not awaited because the method is async void; the drop handler
                // returns while the migration runs.
                StartInfoPathFormsMigrationAsync();
            }
        }
    }
}

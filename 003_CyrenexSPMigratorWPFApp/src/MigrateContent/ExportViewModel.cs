/*
 * Drives the export of SharePoint content to the local file system for one tab, with a file system
 * explorer as the target and a SharePoint resource or list-item explorer as the source. Picking a
 * connection in the dropdown builds the source explorer, and a FetchListItemsMessage swaps it for
 * a list-item explorer until a SwitchToResourceExplorerMessage swaps back. Export fills the shared
 * MigrationConfig, shows the options dialog, then either stores a scheduled job or runs the export
 * service or post-migrator while a background listener started with StartListening runs. The
 * report is saved as New before the run and updated as Complete afterwards. Property changes from
 * every explorer re-raise CanExport, which gates the export button and drag-to-export.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;

using MahApps.Metro.Controls.Dialogs;

using Microsoft.Web.WebView2.Wpf;

using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.PostMigration;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ExportOPtionsDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows;


namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    ///     To Handle the UI logic that is required to export the data from SharePoint Site to File System.
    /// </summary>
    public class ExportViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        #region Fields

        /// <summary>
        /// Written only through the SourceConnection setter, which skips null and new connections,
        /// so an accepted connection stays until another valid one arrives.
        /// </summary>
        private Connection sourceConnection;
        private ResourceExplorerViewModel sourceExplorer;
        /// <summary>
        /// Rebuilt each time this tab receives a FetchListItemsMessage; it holds the rows the user
        /// picked when exporting individual list items.
        /// </summary>
        private ListItemExplorerViewModel sourceItemsExplorer;
        /// <summary>
        /// Visible means the resource explorer is in use; Collapsed means the list-item explorer
        /// is. Export and CanExport both choose their branch from this value.
        /// </summary>
        private Visibility sourceExplorerVisibility;
        private FileSystemExplorerViewModel targetExplorer;
        private bool isMigrationInProgress;
        private string camlQuery;

        #endregion Fields

        #region Constructor

        /// <summary>
        ///     To Initialize the View Model
        /// </summary>
        public ExportViewModel(ILifetimeScope scope, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager, IMetroDialogManager dialogManager, IEventAggregator eventAggregator, IFileSystemManager fileSystemManager, IMigrationHistoryManager migrationHistoryManager, IResourceExplorerBase resourceExplorerBase)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // Registers this instance for the handled message types; every handler compares
            // ViewModelId, because other tabs receive the same messages.
            eventAggregator.Subscribe(this);
            // The target explorer shares this tab's MigrationConfig and ViewModelId and is tagged
            // with the ExportToFileSystem module.
            TargetExplorer = new FileSystemExplorerViewModel(fileSystemManager, eventAggregator, ViewModelId, ExplorerPosition.Target, MigrationModule.ExportToFileSystem, MigrationConfig)
            {
                AllowMultiResourceSelection = true
            };
            // Any property change on the target, such as its busy state or active folder,
            // re-raises CanExport so the button follows it.
            TargetExplorer.PropertyChanged += TargetExplorerNotificationReciever;
            // The chained assignment gives the shared config and this view model the same module
            // value.
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.ExportToFileSystem;
            SourceExplorerVisibility = Visibility.Visible;
            // The dropdown lists ExportSource connections; choosing one raises ConnectionSelected,
            // handled by SourceConnectionSelected, which feeds the SourceConnection setter.
            SourceConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.ExportSource, eventAggregator, ViewModelId, null);
            SourceConnectionExplorer.ConnectionSelected += SourceConnectionSelected;
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Gets or sets the source connection.
        /// </summary>
        /// <value>The source connection.</value>
        public Connection SourceConnection
        {
            get => sourceConnection;

            set
            {
                // A null or new connection is ignored, so the current source explorer and
                // connection stay in place.
                if (value != null && !value.IsNew)
                {
                    sourceConnection = value;
                    // A new explorer is built for each accepted connection. Its loader lambda
                    // reads the sourceConnection field when children are requested, so loads use
                    // whichever connection is stored at that time.
                    SourceExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, async (input) => await ResourceExplorerBase.LoadChildren(input, sourceConnection, true), sourceConnection.SiteUrl, EventAggregator, SourceConnection, ResourceExplorerType.SharePointOnline, ExplorerPosition.Source, ViewModelId)
                    {
                        AllowMultiResourceSelection = true
                    };
                    SourceExplorer.PropertyChanged += SourceExplorerNotificatonReciever;
                    // DisplayName is built from SourceConnection.SiteName, so the tab title is
                    // refreshed once the connection changes.
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }

        /// <summary>
        /// Source explorers the notificaton reciever.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void SourceExplorerNotificatonReciever(object sender, PropertyChangedEventArgs e)
        {
            // Any change in the source explorer, including its selection or busy state, can change
            // CanExport.
            NotifyOfPropertyChange(() => CanExport);
        }

        /// <summary>
        /// Gets or sets the source explorer.
        /// </summary>
        /// <value>The source explorer.</value>
        public ResourceExplorerViewModel SourceExplorer
        {
            get => sourceExplorer;

            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                // CanExport and CanShowTemplateMenu both test SourceExplorer for null, so both are
                // re-raised when it is replaced.
                NotifyOfPropertyChange(() => CanExport);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        /// <summary>
        /// Gets or sets the source items explorer.
        /// </summary>
        /// <value>The source items explorer.</value>
        public ListItemExplorerViewModel SourceItemsExplorer
        {
            get => sourceItemsExplorer;

            set
            {
                sourceItemsExplorer = value;
                NotifyOfPropertyChange(() => SourceItemsExplorer);
            }
        }

        /// <summary>
        /// To Bind the visibilty property for Source Explorer,
        /// </summary>
        public Visibility SourceExplorerVisibility
        {
            get => sourceExplorerVisibility;

            set
            {
                sourceExplorerVisibility = value;
                NotifyOfPropertyChange(() => SourceExplorerVisibility);
                // CanExport checks the resource explorer or the list-item explorer depending on
                // this value, so it must be re-evaluated when the view switches.
                NotifyOfPropertyChange(() => CanExport);
            }
        }

        /// <summary>
        ///     To Get or Set the value of Destination Explorer.
        /// </summary>
        public FileSystemExplorerViewModel TargetExplorer
        {
            get => targetExplorer;

            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
                // CanExport reads TargetExplorer.ActiveParent and IsBusy, so replacing the target
                // re-evaluates it.
                NotifyOfPropertyChange(() => CanExport);
            }
        }

        /// <summary>
        ///     To Set the Display Name of this tool window.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // With no connection the title is Constant.Source + " - " + Constant.MyComputer.
                // The getter also sets TabToolTip each time it is read, so the tooltip follows the
                // title.
                var sourceSiteName = SourceConnection == null ? Constant.Source : SourceConnection.SiteName;
                var tabName = sourceSiteName + " - " + Constant.MyComputer;
                TabToolTip = SKConstant.ExportFromSharePoint + "\r\n" + tabName;
                return tabName;
            }
        }

        public override bool IsMigrationInProgress
        {
            get => isMigrationInProgress;
            set
            {
                // Re-raising CanExport and CanShowTemplateMenu disables export and the template
                // menu while a run is in progress, since both require IsMigrationInProgress to be
                // false.
                isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanExport);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        /// <summary>
        /// Created anew by each Export call and cleared in ReleaseMigrationResources.
        /// GetExportOptions, PrepareThingsToMigrate and ScheduleMigration all read it, so they only
        /// work after Export has set it.
        /// </summary>
        public ExportOptionsDialogViewModel ExportOptionsDialogViewModel { get; set; }

        /// <summary>
        /// Set in Export to true when any selected resource is a Web or Site node; passed to the
        /// options dialog.
        /// </summary>
        public bool IsSelectedWebsOnly { get; set; }

        /// <summary>
        /// Set in Export to true when any selected resource is a DocumentLibrary.
        /// </summary>
        private bool _isSelectedAnyLibrary { get; set; }

        /// <summary>
        /// True only when exactly one resource is selected and it is a DocumentLibrary or List.
        /// </summary>
        public bool _canShowAdvanceOptions { get; set; }

        public string CAMLQuery
        {
            get => camlQuery;
            set
            {
                camlQuery = value;
                NotifyOfPropertyChange(() => CAMLQuery);
            }
        }

        /// <summary>
        /// Releases the explorers and detaches their handlers.
        /// </summary>
        protected override void ReleaseResources()
        {
            // Collections are cleared and handlers detached so the explorers no longer hold data
            // or call back into this view model once the tab is released.
            if (SourceExplorer != null)
            {
                SourceExplorer.RawResources = null;
                SourceExplorer.Resources = null;
                SourceExplorer.PropertyChanged -= SourceExplorerNotificatonReciever;
            }
            if (TargetExplorer != null)
            {
                // The chained assignment nulls both the raw and the bound resource lists.
                TargetExplorer.RawResourceList = TargetExplorer.ResourceList = null;
                TargetExplorer.PropertyChanged -= TargetExplorerNotificationReciever;
            }
            if (SourceConnectionExplorer != null)
                SourceConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
            if (SourceItemsExplorer != null)
            {
                SourceItemsExplorer.RawItems = SourceItemsExplorer.BindedItems = null;
                SourceItemsExplorer.PropertyChanged -= SourceItemsExplorerEventReciever;
            }
            // SourceExplorer is nulled before TargetExplorer, so the CanExport notification raised
            // by the TargetExplorer setter short-circuits on the null source before reading the
            // target.
            SourceExplorer = null;
            TargetExplorer = null;
            base.ReleaseResources();
        }

        /// <summary>
        /// Releases the resources held for the migration.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            // Drops the schedule configuration and the dialog model from the last Export call
            // before the base class releases its own migration resources.
            ExportOptionsDialogViewModel.ScheduleJobConfiguration = null;
            ExportOptionsDialogViewModel = null;
            base.ReleaseMigrationResources();
        }

        /// <summary>
        /// Saves or updates the migration report.
        /// </summary>
        /// <param name="e">The report and the save mode.</param>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            // Any exception while saving or updating is only logged, so a failed report write
            // never stops or fails the export itself.
            try
            {
                // A New report is stamped with the module, this tab's ViewModelId as correlation
                // id and turbo mode off, saved, then kept as CurrentMigrationSession and
                // MigrationConfig.Report so the later Complete update reuses the same object and
                // its Id.
                if (e.SaveMode == SaveMode.New)
                {
                    e.Report.Module = MigrationModule.ExportToFileSystem;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                    MigrationConfig.Report = e.Report;
                }
                else
                {
                    // On completion, low disk space overrides whatever status the report holds
                    // before the update is written.
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.LowDiskSpace;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)MigrationConfig).Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Initiates the migration of selected resources.
        /// </summary>
        public async Task Export(ActionType actionType = ActionType.Export)
        {
            // Nothing below runs unless the low-disk-space check returns true; the flag reset at
            // the end still runs either way.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                // To Prevent the multiple instance creation of Export Option Dialog
                if (!IsAlreadyOpnedPopup)
                {
                    // The flag is set before the dialog is awaited so a second call, such as a
                    // drag during the dialog, skips the block; it is cleared in the finally block
                    // and again at the end of the method.
                    IsAlreadyOpnedPopup = true;
                    // The action type is stored before the dialog is built, so the dialog and
                    // services see whether this is an Export or a PostMigration run.
                    MigrationConfig.ActionType = actionType;
                    IsSelectedWebsOnly = SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.Web || res.Resource.NodeType == SharePointSiteObject.Site);
                    _isSelectedAnyLibrary = SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.DocumentLibrary);
                    _canShowAdvanceOptions = SourceExplorer.SelectedResources.Count == 1 && (SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.DocumentLibrary) || SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.List));
                    // The source and destination webs are set here for the options dialog and set
                    // again in the immediate path before the report is created.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl, SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.SourceConnection = SourceConnection;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.ActiveParent, Constant.FileSystem, string.Empty);
                    // The last argument tells the dialog whether individual list items, rather
                    // than whole resources, are selected.
                    ExportOptionsDialogViewModel = new ExportOptionsDialogViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(SourceConnection, SourceExplorer.SiteUrl, MigrationBaseFactory), IsSelectedWebsOnly, _isSelectedAnyLibrary, _canShowAdvanceOptions, SourceExplorer.SelectedResources.Select(s => s.Resource).ToList(), SourceItemsExplorer != null && SourceItemsExplorer.SelectedResources.Count > 0)
                    {
                        Resources = SourceExplorer.SelectedResources.Select(res => res.Resource).ToList(),
                        Destpath = TargetExplorer.ActiveParent
                    };
                    // Collapsed means items were picked in the list-item explorer. The ID column
                    // index is taken from the first row's table; if it is 3, each selected row
                    // contributes ItemArray[3] as a string to SrcListItemsId.
                    if (SourceExplorerVisibility == Visibility.Collapsed)
                    {
                        ExportOptionsDialogViewModel.SrcFolderUrl = SourceItemsExplorer.SiteUrl;
                        var iDColumnIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                        ExportOptionsDialogViewModel.SrcListItemsId = SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList();
                    };
                    // Only an Ok result continues; any other result falls through to the flag
                    // reset at the end.
                    var dialogResult = await DialogManager.ShowModalPopup(ExportOptionsDialogViewModel, this);
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        // Must run before scheduling or exporting, because it can shrink
                        // SourceExplorer.SelectedResources, which both paths read.
                        PrepareThingsToMigrate();
                        // A scheduled run only stores a job; no report is created and no export
                        // service is started here.
                        if (ExportOptionsDialogViewModel.IsScheduledMigration)
                        {
                            await ScheduleMigration();
                        }
                        else
                        //Proceed immediate migration
                        {
                            try
                            {
                                // The source connection dropdown stays disabled for the rest of
                                // the run.
                                IsSrcConnectionEnabled = false;
                                ActionType = MigrationConfig.ActionType;
                                // The cancellation token is read after PrepareForMigration, so the
                                // config holds the token of the CancelSource in place after that
                                // call.
                                PrepareForMigration();
                                MigrationConfig.CancellationToken = CancelSource.Token;
                                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl, SourceExplorer.SiteName, SourceExplorer.WebId);
                                MigrationConfig.SourceConnection = SourceConnection;
                                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.ActiveParent, Constant.FileSystem, string.Empty);
                                // An Export action records an ExportFromSharePoint session; any
                                // other action, such as PostMigration, records ExportFromArchived.
                                MigrationConfig.InitializeReport(ActionType == ActionType.Export ? MigrationSessionType.ExportFromSharePoint : MigrationSessionType.ExportFromArchived, MigrationModule.ExportToFileSystem);
                                // Saving the New report before the export starts gives
                                // MigrationConfig.Report a stored Id for the Complete update in
                                // the finally block.
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.New
                                });
                                // The options are read from the dialog once and the same object is
                                // handed to whichever service runs.
                                var exportOptions = GetExportOptions();
                                // The listener runs on a thread-pool task for the whole run; every
                                // exit path below calls FinishAddItems and then awaits this task
                                // so it can finish before the status is set.
                                BlockingCollectionHandle = Task.Run(StartListening);
                                // Item-level export is used only when the list-item view is
                                // showing and has selected rows; otherwise the selected resources
                                // from the resource explorer are exported.
                                if (SourceExplorerVisibility == Visibility.Collapsed && SourceItemsExplorer != null && SourceItemsExplorer.SelectedResources.Count > 0)
                                {
                                    // The current view's id is passed with the item IDs so the
                                    // service works against that list view.
                                    string srcViewId = SourceItemsExplorer.ViewDetail.ViewId;
                                    var iDColuIndex = SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                                    // An Export action uses ExportService; any other action uses
                                    // SKExportFromSPPostMigrator. Each service is disposed by its
                                    // using block when the await finishes or throws.
                                    if (actionType == ActionType.Export)
                                    {
                                        using (var service = new Export.ExportService(MigrationBaseFactory, exportOptions))
                                        {
                                            await service.ExportSelectedContent(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColuIndex].ToString()).ToList(), SourceItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl, srcViewId, MigrationConfig.CurrentSourceWeb, targetExplorer.ActiveParent);
                                        }
                                    }
                                    else
                                    {
                                        using (var service = new SKExportFromSPPostMigrator(MigrationBaseFactory))
                                        {
                                            await service.PostExportContent(SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColuIndex].ToString()).ToList(), SourceItemsExplorer.CurrentList, SourceItemsExplorer.SiteUrl, srcViewId, targetExplorer.ActiveParent, exportOptions);
                                        }
                                    }
                                }
                                else
                                {
                                    if (actionType == ActionType.Export)
                                    {
                                        using (var service = new Export.ExportService(MigrationBaseFactory, exportOptions))
                                        {
                                            await service.StartExport(SourceExplorer.SelectedResources.Select(re => re.Resource).ToList());
                                        }
                                    }
                                    else
                                    {
                                        using (var service = new SKExportFromSPPostMigrator(MigrationBaseFactory))
                                        {
                                            await service.StartPostExport(SourceExplorer.SelectedResources.Select(re => re.Resource).ToList(), exportOptions);
                                        }
                                    }
                                }

                                // Signals that no more items will be added, then waits for the
                                // listener before marking the run Completed.
                                MigrationConfig.FinishAddItems();
                                await BlockingCollectionHandle;
                                MigrationStatus = MigrationStatus.Completed;
                                // Only an Export action takes its final status from the config;
                                // other actions keep Completed.
                                if (MigrationConfig.ActionType == ActionType.Export)
                                    SetMigrationStatusFromConfig();
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation through the token ends here with the listener
                                // drained and the status set to Cancelled.
                                MigrationConfig.FinishAddItems();
                                await BlockingCollectionHandle;
                                ((CyrenexBaseConfig)MigrationConfig).Logger.LogInfoMessage("Export: Operation Cancelled by User");
                                MigrationStatus = MigrationStatus.Cancelled;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is logged and the status set to Failed; the
                                // exception is not rethrown, so the finally block still reports
                                // and refreshes.
                                MigrationConfig.FinishAddItems();
                                await BlockingCollectionHandle;
                                ((CyrenexBaseConfig)MigrationConfig).Logger.LogException(ex);
                                MigrationStatus = MigrationStatus.Failed;
                            }
                            finally
                            {
                                // Runs on every outcome: clears the popup flag, signals
                                // completion, writes the Complete report, refreshes the target
                                // folder listing, asks for recent sessions to update and shows the
                                // completion dialog.
                                IsAlreadyOpnedPopup = false;
                                NotifyMigrationCompleted();
                                // SaveMode.Complete takes the update branch of GenerateReport,
                                // which can switch the status to LowDiskSpace.
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.Complete
                                });
                                TargetExplorer.RefreshCollection();
                                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                                // The second argument is true only when this view model's
                                // ActionType, copied from the config at the start of the run, is
                                // Export.
                                ShowMigrationCompletionDialog(MigrationConfig.ActionType, ActionType == ActionType.Export);
                            }
                        }
                    }
                }
            }
            // Also reached when the disk check fails, a popup is already open or the dialog is not
            // accepted, so the flag never stays set.
            IsAlreadyOpnedPopup = false;
        }

        /// <summary>
        /// Gets the export options.
        /// </summary>
        /// <returns></returns>
        private ExportOptions GetExportOptions()
        {
            // Copies the dialog's choices into a new ExportOptions with the target folder.
            // IsFilterByRangeEnabled is forced true when advanced options can be shown, are shown
            // and the filter type is OldVersionMode; otherwise it takes the dialog's value.
            // IsContent depends only on the list-item explorer having selected rows, not on which
            // view is showing.
            return new ExportOptions
            {
                CanAllowFlattenHierarchy = ExportOptionsDialogViewModel.CanAllowFlattenHierarchy,
                CanMigrateLibraries = ExportOptionsDialogViewModel.CanMigrateLibraries,
                CanMigrateLists = ExportOptionsDialogViewModel.CanMigrateLists,
                CanMigrateSubWebs = ExportOptionsDialogViewModel.CanMigrateSubWebs,
                IsLimitEnabled = ExportOptionsDialogViewModel.IsLimitEnabled,
                IsPreserveMetaData = ExportOptionsDialogViewModel.IsPreserveMetaData,
                IsPreserveVersionHistory = ExportOptionsDialogViewModel.IsPreserveVersionHistory,
                ReplaceWith = ExportOptionsDialogViewModel.ReplaceWith,
                SilentModeActionBehaviour = ExportOptionsDialogViewModel.SilentModeActionBehaviour,
                Versions = ExportOptionsDialogViewModel.Versions,
                Target = TargetExplorer.ActiveParent,
                CanIncludeMissingFolders = ExportOptionsDialogViewModel.CanIncludeMissingFolders,
                AdvancedFilterType = ExportOptionsDialogViewModel.AdvancedFilterType,
                FilterByRangeType = ExportOptionsDialogViewModel.FilterByRangeType,
                FilterRangeEndDate = ExportOptionsDialogViewModel.FilterRangeEndDate,
                FilterRangeStartDate = ExportOptionsDialogViewModel.FilterRangeStartDate,
                IsFilterByRangeEnabled = (ExportOptionsDialogViewModel.CanShowAdvanceOptions && ExportOptionsDialogViewModel.ShowAdvanceOptions && ExportOptionsDialogViewModel.AdvancedFilterType == AdvancedFilterType.OldVersionMode ? true : ExportOptionsDialogViewModel.IsFilterByRangeEnabled),
                CAMLQuery = ExportOptionsDialogViewModel.CAMLQuery,
                IsContent = (SourceItemsExplorer != null && SourceItemsExplorer.SelectedResources.Count > 0),
                MetaDataFilePath = ExportOptionsDialogViewModel.SelectedFilePath,
                IsLimit256 = ExportOptionsDialogViewModel.IsLimit256,
                LimitExceededPath = ExportOptionsDialogViewModel.LimitExceededPath,
                CanExportChunkwise = ExportOptionsDialogViewModel.CanExportChunkWise
            };
        }

        /// <summary>
        /// Stores the dialog's schedule settings, the serialized config and the selection as a
        /// ScheduledItem, then reports success or failure in a dialog.
        /// </summary>
        private async Task ScheduleMigration()
        {
            // Starts true and is cleared only by the catch block, so it decides which message the
            // final dialog shows and whether other views are told to update.
            bool isScheduled = true;
            // For Office365 connections only a warning dialog is shown; nothing is saved and no
            // update message is published.
            if (SourceConnection.AuthenticationType == AuthenticationType.Office365)
            {
                var messageDialog = new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg + " in source", Constant.Ok, DialogButtons.OkCancel, 80, true);
                await DialogManager.ShowModalPopup(messageDialog, this);
            }
            else
            {
                try
                {
                    IsBusy = true;
                    await Task.Delay(200);
                    List<KeyValuePair<string, SharePointSiteObject>> selectedSourceItems = new List<KeyValuePair<string, SharePointSiteObject>>();
                    SharePointSiteObject spObject;
                    // If any selected resource is a Web, Site or DocumentDriveItem, the whole job
                    // is stored as Web and every entry is keyed by SiteUrl; otherwise it is stored
                    // as List and keyed by resource ID. A Site plus a List gives two entries, both
                    // keyed by SiteUrl.
                    if (SourceExplorer.SelectedResources.FirstOrDefault(s => s.Resource.NodeType == SharePointSiteObject.Web || s.Resource.NodeType == SharePointSiteObject.Site || s.Resource.NodeType == SharePointSiteObject.DocumentDriveItem) != null)
                    {
                        spObject = SharePointSiteObject.Web;
                        selectedSourceItems = SourceExplorer.SelectedResources.Select(r => new KeyValuePair<string, SharePointSiteObject>(r.Resource?.SiteUrl, r.Resource.NodeType)).ToList();

                    }
                    else
                    {
                        spObject = SharePointSiteObject.List;
                        selectedSourceItems = SourceExplorer.SelectedResources.Select(r => new KeyValuePair<string, SharePointSiteObject>(r.Resource?.ID, r.Resource.NodeType)).ToList();

                    }
                    // These config fields are set before the config is serialized so the stored
                    // job carries the source and destination.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl, SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.SourceConnection = SourceConnection;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.ActiveParent, Constant.FileSystem, string.Empty);
                    // The config is serialized to JSON with Newtonsoft.Json at this point, so
                    // later changes to MigrationConfig do not change the stored job.
                    var scheduledItem = new ScheduledItem()
                    {
                        Name = ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduleName,
                        ScheduledDate = ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduledDate,
                        CreatedOn = DateTime.Now,
                        MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(MigrationConfig),
                        SharePointObect = spObject,
                        MigrationModule = MigrationModule.ExportToFileSystem,
                        MigrationStatus = ScheduledMigrationStatus.Scheduled,
                        SelectedSourceItems = Newtonsoft.Json.JsonConvert.SerializeObject(selectedSourceItems),
                        ScheduleInterval = ExportOptionsDialogViewModel.ScheduleJobConfiguration.SelectedInterval,
                        ScheduleConfig = ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = ExportOptionsDialogViewModel.ScheduleJobConfiguration.StartFrom,
                        EndsOn = ExportOptionsDialogViewModel.ScheduleJobConfiguration.EndsOn
                    };
                    // Without a parent schedule the item gets ParentId 0 and an empty ParentName.
                    if (ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduleParent != null)
                    {
                        scheduledItem.ParentId = ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduleParent.Id;
                        scheduledItem.ParentName = ExportOptionsDialogViewModel.ScheduleJobConfiguration.ScheduleParent.Title;
                    }
                    else
                    {
                        scheduledItem.ParentId = 0;
                        scheduledItem.ParentName = string.Empty;
                    }
                    // The export options are serialized separately from the config, using the same
                    // mapping that the immediate path uses.
                    scheduledItem.CopyOptions = SerializationHelper.Serialize(GetExportOptions());
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);

                    ((CyrenexBaseConfig)MigrationConfig).Logger.LogInfoMessage("CreateDirectoryIfNotExists : Creation of Directory in File System Completed (CreateDirectory)");
                }
                catch (Exception ex)
                {
                    isScheduled = false;
                    ((CyrenexBaseConfig)MigrationConfig).Logger.LogException(ex);
                }
                finally
                {
                    // The busy state is cleared first; the update message goes out only on
                    // success, and the dialog shows either the scheduled or the failed message.
                    IsBusy = false;
                    if (isScheduled)
                        EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                    var messageDialog = new ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.OkCancel, 80, true);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
            }
        }

        #endregion Methods

        #region Events and Handlers

        /// <summary>
        /// Sources the connection selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void SourceConnectionSelected(object sender, EventArgs e)
        {
            // A selection is ignored while the migration is paused or when the dropdown has no
            // connection.
            if (MigrationStatus != MigrationStatus.Paused && SourceConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                // The setter builds a new source explorer from the result of ModelConverter.Clone
                // unless that result is null or marked new.
                SourceConnection = ModelConverter.Clone(SourceConnectionExplorer.Connection);
                MigrationConfig.SourceConnection = SourceConnection;
            }
        }

        /// <summary>
        /// Target changes, such as the active folder or busy state, can flip CanExport, so it is
        /// re-raised on every change.
        /// </summary>
        private void TargetExplorerNotificationReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanExport);
        }

        #endregion Events and Handlers

        #region Validation

        /// <summary>
        /// To check whether context menu can be shown or not
        /// </summary>
        public bool CanShowTemplateMenu => SourceExplorer != null && TargetExplorer.ActiveParent != Constant.MyComputer && !IsMigrationInProgress;

        /// <summary>
        /// Preparations things to migrate.
        /// </summary>
        private void PrepareThingsToMigrate()
        {
            // When sub-webs are to be migrated and any Site node is selected, every non-Site
            // selection is removed in place. Selecting a Site and two Lists leaves only the Site.
            if (ExportOptionsDialogViewModel.CanMigrateSubWebs)
            {
                if (SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.Site))
                {
                    SourceExplorer.SelectedResources.RemoveAll(res => res.Resource.NodeType != SharePointSiteObject.Site);
                }
            }
        }

        /// <summary>
        /// To check whether Copy button can be enabled or not based on seleted item
        /// </summary>
        /// <returns></returns>
        public bool CanExport
        {
            get
            {
                // Export needs a source explorer, a target folder other than the MyComputer root
                // and no run in progress. A selected Site with nothing busy and a real folder open
                // gives true.
                if (SourceExplorer != null && TargetExplorer.ActiveParent != Constant.MyComputer && !IsMigrationInProgress)
                {
                    // In the resource view the selection rules and the source's busy state decide;
                    // in the item view there must be selected rows and the item explorer must be
                    // idle. A null item explorer makes the lifted comparison false.
                    if (SourceExplorerVisibility == Visibility.Visible ? CanCopyBtnEnabled() && !SourceExplorer.IsBusy : (SourceItemsExplorer?.SelectedItemsCount > 0) && !SourceItemsExplorer.IsBusy)
                    {
                        return !TargetExplorer.IsBusy;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// To make the Copy button enable
        /// </summary>
        /// <returns></returns>
        private bool CanCopyBtnEnabled()
        {
            // A null explorer makes the comparison false, so nothing is enabled without a source.
            if (SourceExplorer?.SelectedItemsCount > 0)
            {
                // A selection may not mix Web or Site nodes with List or DocumentLibrary nodes,
                // and may not contain drive items or library items. Web plus List gives false,
                // List plus DocumentLibrary gives true, one file gives false.
                return
            (!SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.Web || res.Resource.NodeType == SharePointSiteObject.Site) ||
            !SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.List || res.Resource.NodeType == SharePointSiteObject.DocumentLibrary)) &&
            !SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.DocumentDriveItem || res.Resource.NodeType == SharePointSiteObject.DocumentLibraryItem);
            }
            else
                return false;
        }

        /// <summary>
        /// Source items explorers the event reciever.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void SourceItemsExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            // Selecting or loading rows in the item explorer changes CanExport.
            NotifyOfPropertyChange(() => CanExport);
        }

        #endregion Validation

        #region IHandle implement

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(FetchListItemsMessage message)
        {
            // Messages from this tab for either explorer position open the item explorer, built
            // with SourceExplorer's connection and the message's site URL and list.
            if (message != null && message.ViewModelId == ViewModelId && (message.ExplorerPosition == ExplorerPosition.Target || message.ExplorerPosition == ExplorerPosition.Source))
            {
                SourceItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(SourceExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory), message.List, ExplorerPosition.Source, ViewModelId);
                SourceItemsExplorer.PropertyChanged += SourceItemsExplorerEventReciever;
                // Collapsing the resource view switches CanExport and Export to the item-level
                // branch and locks the connection dropdown.
                SourceExplorerVisibility = Visibility.Collapsed;
                IsSrcConnectionEnabled = false;
            }
        }

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(SwitchToResourceExplorerMessage message)
        {
            // Only source-side messages for this tab apply. The item data is cleared but the item
            // explorer object stays assigned, so its selection count still feeds IsContent in
            // GetExportOptions.
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Source)
            {
                SourceItemsExplorer.RawItems = null;
                SourceItemsExplorer.BindedItems = null;
                SourceExplorerVisibility = Visibility.Visible;
                IsSrcConnectionEnabled = true;
            }
        }

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                // Each closed dialog type has its own model and visibility cleared; other types
                // are ignored.
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogViewModel.EventAggregator.Unsubscribe(AddConnectionDialogViewModel);
                    AddConnectionDialogViewModel.EventAggregator = null;
                    AddConnectionDialogViewModel = null;
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    // Closing the completion dialog clears the cancellation flag and the report so
                    // the next run starts without the previous report.
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialog = null;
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
        /// To handle dragged event coming from Upload tool.
        /// </summary>
        /// <param name="message"></param>
        public async override void Handle(DraggedMessage message)
        {
            // Dropping onto the file system side of this tab starts an export only when CanExport
            // allows it.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.FileSystem && CanExport)
                await Export();
        }

        public async void Handle(StartPostCheckMigrationMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                // Resets the same state as closing the completion dialog, then runs a
                // PostMigration export with IsAutoPostMigration set for its whole duration.
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                IsAutoPostMigration = true;
                await Export(ActionType.PostMigration);
                IsAutoPostMigration = false;
            }
        }
        #endregion IHandle implement


    }

}

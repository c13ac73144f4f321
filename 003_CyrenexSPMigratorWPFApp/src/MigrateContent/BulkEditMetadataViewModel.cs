/*
 * Drives a tab that edits the metadata of list items on a single connected site. It can update
 * selected items through a template, export them to a spreadsheet, or import changes from a
 * spreadsheet. Choosing a connection builds a resource explorer. A FetchListItemsMessage for this
 * tab then swaps in an item explorer, and the Can* properties, re-raised on every relevant state
 * change, gate the three commands. Each command opens BulkEditTemplatesDialogViewModel, stores the
 * returned template and runs one Start method. Each Start method prepares MigrationConfig, saves a
 * report, drains progress on a listener task while a factory-made migrator runs, then updates the
 * report and shows the completion dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.BulkEditTemplatesDialog;
using Cyrenex.SPMigrator.WPF.App.Extensions;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using ModelConverter = Cyrenex.SPMigrator.Helper.Common.ModelConverter;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Listens for three message types; every handler compares the message's ViewModelId with this
    /// instance's, so messages aimed at other open tabs are ignored.
    /// </summary>
    public class BulkEditMetadataViewModel : MigrationBaseScreen, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>, IHandle<CloseDialogMessage>
    {
        /// <summary>
        /// Backing field for IsMigrationInProgress; it is read by all three Can* properties.
        /// </summary>
        private bool isMigrationInProgress;
        private Connection sourceConnection;
        /// <summary>
        /// Visible while the user browses lists and libraries, Collapsed once an item explorer is
        /// shown; every Can* property requires Collapsed.
        /// </summary>
        private Visibility sourceExplorerVisibility;
        private Controls.ResourceExplorerViewModel sourceExplorer;
        private Controls.ListItemExplorerViewModel sourceItemsExplorer;
        private bool canShowInfo;

        /// <summary>
        /// Reading the display name also rewrites TabToolTip, so the tooltip follows the connection
        /// each time the name is read; with no connection both texts use Constant.Source in place
        /// of a site name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Null check runs first because SourceConnection stays null until a connection is
                // picked.
                var srcName = SourceConnection == null ? Constant.Source : SourceConnection.SiteName;
                var displayName = $"Bulk edit meta data of {srcName}";
                this.TabToolTip = $"Bulk Update List/Library Metadata\r\n{srcName}";
                return displayName;
            }
        }

        public override bool IsMigrationInProgress
        {
            get => this.isMigrationInProgress;

            // Raises the three Can* properties as well, because each of them reads this flag and
            // the UI would otherwise keep stale enabled states.
            set
            {
                this.isMigrationInProgress = value;
                this.NotifyOfPropertyChange(() => this.IsMigrationInProgress);
                this.NotifyOfPropertyChange(() => this.CanBulkEdit);
                this.NotifyOfPropertyChange(() => this.CanExport);
                this.NotifyOfPropertyChange(() => this.CanImport);
            }
        }

        public Connection SourceConnection
        {
            get => this.sourceConnection;

            // Null values and connections flagged IsNew are dropped silently: the field keeps its
            // previous value and no change is raised, so DisplayName keeps the previous site name.
            set
            {
                if (value != null && !value.IsNew)
                {
                    this.sourceConnection = value;
                    this.NotifyOfPropertyChange(() => this.SourceConnection);
                    // DisplayName is derived from the connection, so it must be re-raised here for
                    // the tab title and tooltip to update.
                    this.NotifyOfPropertyChange(() => this.DisplayName);
                }
            }
        }

        public Visibility SourceExplorerVisibility
        {
            get => this.sourceExplorerVisibility;

            // Raises the Can* properties too, since all three require the resource explorer to be
            // Collapsed.
            set
            {
                this.sourceExplorerVisibility = value;
                this.NotifyOfPropertyChange(() => this.SourceExplorerVisibility);
                this.NotifyOfPropertyChange(() => this.CanBulkEdit);
                this.NotifyOfPropertyChange(() => this.CanExport);
                this.NotifyOfPropertyChange(() => this.CanImport);
            }
        }

        public Controls.ResourceExplorerViewModel SourceExplorer
        {
            get => this.sourceExplorer;

            set
            {
                this.sourceExplorer = value;
                this.NotifyOfPropertyChange(() => this.SourceExplorer);
            }
        }

        public Controls.ListItemExplorerViewModel SourceItemsExplorer
        {
            get => this.sourceItemsExplorer;

            set
            {
                this.sourceItemsExplorer = value;
                this.NotifyOfPropertyChange(() => this.SourceItemsExplorer);
            }
        }

        /// <summary>
        /// True only when nothing is running, both explorers exist, at least one item row is
        /// selected, the item view is showing and the item explorer is not busy; for example, zero
        /// selected rows disables it even while items are visible.
        /// </summary>
        public bool CanBulkEdit
        {
            get => !this.IsMigrationInProgress &&
                   this.SourceExplorer != null &&
                   this.SourceItemsExplorer != null &&
                   this.SourceItemsExplorer.SelectedResources != null &&
                   this.SourceItemsExplorer.SelectedResources.Count > 0 &&
                   this.SourceExplorerVisibility == Visibility.Collapsed && !this.SourceItemsExplorer.IsBusy;
        }

        /// <summary>
        /// Same gate as CanBulkEdit without the selection checks, so import is available with no
        /// rows selected.
        /// </summary>
        public bool CanImport
        {
            get => !this.IsMigrationInProgress &&
                   this.SourceExplorer != null &&
                   this.SourceItemsExplorer != null &&
                   this.SourceExplorerVisibility == Visibility.Collapsed && !this.SourceItemsExplorer.IsBusy;
        }

        /// <summary>
        /// Same conditions as CanBulkEdit, grouped differently; export is disabled when no row is
        /// selected.
        /// </summary>
        public bool CanExport
        {
            get => !this.IsMigrationInProgress && this.SourceExplorer != null &&
                   (this.SourceItemsExplorer != null && this.SourceItemsExplorer.SelectedResources != null &&
                    this.SourceItemsExplorer.SelectedResources.Count > 0
                    && this.SourceExplorerVisibility == Visibility.Collapsed && !this.SourceItemsExplorer.IsBusy);
        }

        /// <summary>
        /// Template returned by the template dialog on Ok; every Start method reads it and
        /// ReleaseMigrationResources clears it.
        /// </summary>
        private SKBulkUpdateTemplate _bulkEditTemplate { get; set; }

        /// <summary>
        /// Sheet names read from the chosen workbook, handed to the import dialog.
        /// </summary>
        private List<string> _sheets { get; set; }

        /// <summary>
        /// Shared by import (the opened workbook) and export (the save target); each command
        /// overwrites it before use, so the latest command's path is what the Start methods read.
        /// </summary>
        private string _selectedFilePath { get; set; }

        /// <summary>
        /// Resolved from the IoC container in the constructor and passed on to the dialog and the
        /// import migrator.
        /// </summary>
        private IExcelManager _excelManager { get; set; }

        /// <summary>
        /// True until the first connection is chosen, after which
        /// SourceConnection_ConnectionSelected sets it false.
        /// </summary>
        public bool CanShowInfo
        {
            get { return canShowInfo; }
            set
            {
                canShowInfo = value;
                this.NotifyOfPropertyChange(() => CanShowInfo);
            }
        }

        public BulkEditMetadataViewModel(ILifetimeScope scope, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager, IMetroDialogManager dialogManager, IMigrationHistoryManager historyManager, IEventAggregator eventAggregator, IResourceExplorerBase resourceExplorerBase)
           : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, historyManager, eventAggregator, resourceExplorerBase)
        {
            // Subscribing first ensures the message handlers below are reached for this instance.
            this.EventAggregator.Subscribe(this);
            // Both the shared config and this screen are tagged BulkEdit; GenerateReport later
            // copies this module onto saved reports unless the report is already BulkImport or
            // BulkExport.
            this.MigrationConfig.MigrationModule = this.MigrationModule = MigrationModule.BulkEdit;
            this.SourceConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Source, eventAggregator, this.ViewModelId);
            this.SourceConnectionExplorer.ConnectionSelected += this.SourceConnection_ConnectionSelected;
            // Starts on the list browser; the item view appears only after a
            // FetchListItemsMessage.
            this.SourceExplorerVisibility = Visibility.Visible;
            this._excelManager = IoC.Get<IExcelManager>();
            this.CanShowInfo = true;
        }

        /// <summary>
        /// Save mode stamps the module, correlation id and non-turbo flag, saves the report and
        /// copies the stored Id back into MigrationConfig.Report so the later Update call targets
        /// the same record. Update mode marks the report DiskWarning when disk space was low, then
        /// overwrites the record by its Id. Callers pass MigrationConfig.Report itself, so both
        /// modes act on one object.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            if (e.SaveMode == SaveMode.Save)
            {
                // Keeps BulkImport and BulkExport, set by InitializeReport in the import and
                // export paths; any other module is replaced by BulkEdit.
                if (e.Report.Module != MigrationModule.BulkImport && e.Report.Module != MigrationModule.BulkExport)
                {
                    e.Report.Module = this.MigrationModule;
                }
                e.Report.CorrelationId = this.ViewModelId;
                e.Report.IsTurboMode = false;

                await this.MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                this.MigrationConfig.Report.Id = e.Report.Id;
                // Makes the saved report the current session of this screen.
                this.CurrentMigrationSession = e.Report;
            }
            else
            {
                if (this.IsDataLow)
                {
                    e.Report.Status = MigrationConclusion.DiskWarning;
                }

                await this.MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
            }
        }

        /// <summary>
        /// Clears each explorer's data and unhooks this view model's handlers before dropping the
        /// references, so the explorers stop calling back into this instance; base cleanup runs
        /// last.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (this.SourceExplorer != null)
            {
                this.SourceExplorer.RawResources = null;
                this.SourceExplorer.Resources = null;
                this.SourceExplorer.PropertyChanged -= this.SourceExplorer_PropertyChanged;
            }

            this.SourceExplorer = null;

            if (this.SourceItemsExplorer != null)
            {
                this.SourceItemsExplorer.RawItems = null;
                this.SourceItemsExplorer.BindedItems = null;
                this.SourceItemsExplorer.PropertyChanged -= this.SourceItemsExplorer_PropertyChanged;
            }

            this.SourceItemsExplorer = null;

            if (this.SourceConnectionExplorer != null)
            {
                this.SourceConnectionExplorer.ConnectionSelected -= this.SourceConnection_ConnectionSelected;
            }

            base.ReleaseResources();
        }

        /// <summary>
        /// Drops per-run state (template and mappings) before the base class releases its own
        /// migration resources.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            this._bulkEditTemplate = null;
            this.PeopleOrGroupMappings = null;
            this.PermisssionLevelMappings = null;
            base.ReleaseMigrationResources();
        }

        /// <summary>
        /// Selections are ignored while a migration is InProgress, and also when the dropdown has
        /// no connection.
        /// </summary>
        private void SourceConnection_ConnectionSelected(object sender, EventArgs e)
        {
            if (this.MigrationStatus != MigrationStatus.InProgress && this.SourceConnectionExplorer.Connection != null)
            {
                this.SourceConnection = ModelConverter.Clone(this.SourceConnectionExplorer.Connection);
                this.MigrationConfig.SourceConnection = this.SourceConnection;
                // Source and destination are the same connection, because the edits are written
                // back to the site they were read from.
                this.MigrationConfig.DestinationConnection = this.SourceConnection;
                // The explorer loads child nodes through ResourceExplorerBase.LoadChildren with
                // the selected connection and sits on the left as the source explorer.
                this.SourceExplorer = new Controls.ResourceExplorerViewModel(
                       this.MigrationBaseFactory, (input) => this.ResourceExplorerBase.LoadChildren(input, this.SourceConnection, true), this.SourceConnection.SiteUrl,
                           this.EventAggregator, this.SourceConnection, ResourceExplorerType.Source, ExplorerPosition.Left, this.ViewModelId);
                this.CanShowInfo = false;
                // Hooked after creation so explorer changes can re-enable or disable export;
                // ReleaseResources unhooks it.
                this.SourceExplorer.PropertyChanged += this.SourceExplorer_PropertyChanged;
            }
        }

        /// <summary>
        /// Only CanExport is re-raised for resource explorer changes.
        /// </summary>
        private void SourceExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.NotifyOfPropertyChange(() => this.CanExport);
        }

        /// <summary>
        /// Item explorer changes (selection, busy state) feed all three Can* properties, so each is
        /// re-raised.
        /// </summary>
        private void SourceItemsExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.NotifyOfPropertyChange(() => this.CanBulkEdit);
            this.NotifyOfPropertyChange(() => this.CanImport);
            this.NotifyOfPropertyChange(() => this.CanExport);
        }

        /// <summary>
        /// Builds the package with identical source and target. The list comes from the item
        /// explorer's CurrentList when an item explorer exists, else from the resource explorer's
        /// selected node.
        /// </summary>
        private ContentMigrationInputPackage GetInputPackage()
        {
            return new ContentMigrationInputPackage()
            {
                SourceConnetion = this.SourceConnection,
                TargetConnection = this.SourceConnection,
                SourceList = this.SourceItemsExplorer != null ? this.SourceItemsExplorer.CurrentList : this.SourceExplorer.SelectedResource.Resource,
                TargetList = this.SourceItemsExplorer != null ? this.SourceItemsExplorer.CurrentList : this.SourceExplorer.SelectedResource.Resource,
            };
        }

        /// <summary>
        /// Runs only after the low-disk-space check passes. It is async void, so every failure is
        /// caught here, logged and shown to the user. IsBusy is always reset in finally, whether
        /// the file dialog is cancelled, the template dialog is dismissed or the import throws.
        /// </summary>
        public async void ImportFromExcel()
        {
            if (await this.CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    this.IsBusy = true;
                    var dialog = new OpenFileDialog();
                    dialog.FilterSpreadSheets();

                    var dr = dialog.ShowDialog();

                    if (dr == true)
                    {
                        // Set before the dialog and the import so MigrationConfig.ActionType picks
                        // it up in StartImportBulkEdit.
                        this.ActionType = ActionType.Import;
                        this._selectedFilePath = dialog.FileName;
                        // Sheet names are read before the template dialog opens because the dialog
                        // receives them in its constructor.
                        this._sheets = new List<string>(await this._excelManager.GetExcelSheetsAsync(this._selectedFilePath));
                        // Refreshes CurrentList first so the dialog and the input package see the
                        // list's current state.
                        await this.SourceItemsExplorer.UpdateCurrentList();
                        var bulkEditTemplateDialog = new BulkEditTemplatesDialogViewModel(
                            this.MigrationBaseFactory,
                            this.EventAggregator,
                            this.MigrationModule,
                            this.GetInputPackage(),
                            this.SourceExplorer.SiteUrl,
                            this.ViewModelId,
                            this.SourceItemsExplorer.CurrentList,
                            BulkEditMetadataAction.Import,
                            this._selectedFilePath,
                            this._sheets,
                            this._excelManager);

                        var dialogResult = await this.DialogManager.ShowModalPopup(bulkEditTemplateDialog, this);

                        // Any result other than Ok ends the command without importing; on Ok the
                        // template is stored before StartImportBulkEdit reads it.
                        if (dialogResult.Result == MetroDialogResult.Ok)
                        {
                            // Busy is cleared before the long-running import starts; finally
                            // clears it again.
                            this.IsBusy = false;
                            var message = (BulkEditTemplateMessage)dialogResult.Data;
                            this._bulkEditTemplate = message.SKBulkEditTemplate;
                            await this.StartImportBulkEdit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex, "");
                    this.ShowExceptionDetails(ex);
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Proposes a file name built from the list name, e.g. a list named "Documents" yields
        /// "Documents - SelectedItems.xlsx". Nothing happens unless the user confirms the save
        /// dialog. BulkEdit is async void, so this method returns before the export finishes.
        /// </summary>
        public void ExportToExcel()
        {
            var dialog = new SaveFileDialog()
            {
                FileName = this.GetInputPackage().SourceList.Name + " - SelectedItems",
                DefaultExt = ".xlsx",
                Filter = "Excel documents (.xlsx)|*.xlsx",
            };

            var dr = dialog.ShowDialog();

            if (dr == true)
            {
                this._selectedFilePath = dialog.FileName;
                this.BulkEdit(BulkEditMetadataAction.Export);
            }
        }

        /// <summary>
        /// Shared entry point for template updates and exports. It refreshes the list, hands the
        /// dialog the selected item IDs and view details, then routes to StartBulkEdit or
        /// StartExportBulkEdit. Failures are logged only, and IsBusy is reset in finally.
        /// </summary>
        public async void BulkEdit(BulkEditMetadataAction bulkEditAction)
        {
            if (await this.CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    this.IsBusy = true;
                    // The action type is Import for both the update and the export path.
                    this.ActionType = ActionType.Import;
                    await this.SourceItemsExplorer.UpdateCurrentList();
                    var bulkEditTemplateDialog = new BulkEditTemplatesDialogViewModel(
                        this.MigrationBaseFactory,
                        this.EventAggregator,
                        this.MigrationModule,
                        this.GetInputPackage(),
                        this.SourceExplorer.SiteUrl,
                        this.ViewModelId,
                        this.SourceItemsExplorer.CurrentList,
                        bulkEditAction);

                    // IDs are gathered only when rows are selected; with none selected
                    // SrcListItemsId is left as the dialog set it.
                    if (this.SourceItemsExplorer.SelectedResources.Count > 0)
                    {
                        // The ID column's position is taken from the first selected row's table
                        // and applied to every row. For example, with "ID" at index 2, rows whose
                        // third values are 12 and 15 give ["12", "15"].
                        var iDColumnIndex = this.SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                        bulkEditTemplateDialog.SrcListItemsId = this.SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList();
                    }

                    // The dialog receives the item explorer's site URL, view id and view detail so
                    // it works against the same view the user is looking at.
                    bulkEditTemplateDialog.SrcFolderUrl = this.SourceItemsExplorer.SiteUrl;
                    bulkEditTemplateDialog.SrcListViewId = this.SourceItemsExplorer.ViewDetail.ViewId;
                    bulkEditTemplateDialog.ViewDetail = this.SourceItemsExplorer.ViewDetail;

                    var dialogResult = await this.DialogManager.ShowModalPopup(bulkEditTemplateDialog, this);

                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        this.IsBusy = false;
                        var message = (BulkEditTemplateMessage)dialogResult.Data;
                        this._bulkEditTemplate = message.SKBulkEditTemplate;
                        // Routing uses the action returned in the dialog's message, not the
                        // bulkEditAction argument; any action other than Update goes to export.
                        if (message.BulkEditMetadataAction == BulkEditMetadataAction.Update)
                            await this.StartBulkEdit();
                        else
                            await this.StartExportBulkEdit();
                    }
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Runs a template update over the selected items. The report is saved before any work so
        /// it has an Id, and the progress listener is awaited on every exit path. In finally the
        /// report is updated, recent sessions are refreshed, the items are reloaded and the
        /// completion dialog is shown.
        /// </summary>
        public async Task StartBulkEdit()
        {
            try
            {
                this.PrepareForMigration();
                this.MigrationConfig.ActionType = this.ActionType;
                // Source and destination web are one object; a SiteUrl without a trailing "/" gets
                // one appended, while one that already ends in "/" is used as is.
                this.MigrationConfig.CurrentSourceWeb = this.MigrationConfig.CurrentDestinationWeb = new SKWebInfo(
                                                   this.SourceExplorer.SiteUrl.EndsWith("/") ? this.SourceExplorer.SiteUrl : this.SourceExplorer.SiteUrl + "/",
                                                   this.SourceExplorer.SiteName, this.SourceExplorer.WebId);
                // No template or site mappings apply to a metadata edit, so values left from
                // earlier runs are cleared.
                this.MigrationConfig.Template = null;
                this.MigrationConfig.SiteTemplateMappings = null;
                // Both the token and its source go into the config so the migrator can observe and
                // trigger cancellation.
                this.MigrationConfig.CancellationToken = this.CancelSource.Token;
                this.MigrationConfig.cts = this.CancelSource;
                // The report must exist before GenerateReport saves it below.
                this.MigrationConfig.InitializeReport(MigrationSessionType.MigrateSPHub);
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Save,
                });
                // Awaited before the migrator starts.
                await this.SetRootSiteUrl();
                // Same ID extraction as in BulkEdit, recomputed from the current selection at the
                // time the run starts.
                var iDColumnIndex = this.SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                var selectedItems = this.SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList();
                // The listener starts before the migrator so it can consume progress items as they
                // are added.
                this.BlockingCollectionHandle = Task.Run(this.StartListening);
                using (var skMigrator = this.MigrationBaseFactory.GetInstance<ISKBulkUpdateMetadata>())
                {
                    // StartBulkUpdate is pushed to the thread pool so the UI thread stays free;
                    // the migrator is disposed when the using block ends.
                    await Task.Run(() => skMigrator.StartBulkUpdate(
                            selectedItems,
                            this.SourceItemsExplorer.CurrentList,
                            this.SourceItemsExplorer.SiteUrl,
                            this.SourceItemsExplorer.ViewDetail.ViewId,
                            this._bulkEditTemplate));
                }

                // Marks the end of item production so the listener can finish; it must come before
                // awaiting the listener, and each catch repeats this pair for the same reason.
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                // On normal completion the final status comes from the config rather than being
                // set here.
                this.SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogInfoMessage($"StartBulkEdit: Operation cancelled by user");
                // Cancellation is reported as Cancelled; any other exception below is logged and
                // reported as Crashed.
                this.MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogException(ex, "");
                this.MigrationStatus = MigrationStatus.Crashed;
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the saved record always gets
                // its final status.
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Update,
                });
                this.NotifyMigrationCompleted();
                this.EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // Reloads the items so edited metadata shows in the grid.
                await this.SourceItemsExplorer.RefreshCollection();
                this.ShowMigrationCompletionDialog(ActionType.Import);
                // The cancellation source is disposed only after every step that uses its token
                // has finished.
                this.CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Same sequence as StartBulkEdit, but the report is initialized as BulkImport. The
        /// migrator takes the chosen workbook path and the Excel manager instead of selected item
        /// IDs, and it tolerates a missing ViewDetail by passing a null view id.
        /// </summary>
        public async Task StartImportBulkEdit()
        {
            try
            {
                this.PrepareForMigration();
                this.MigrationConfig.ActionType = this.ActionType;
                this.MigrationConfig.CurrentSourceWeb = this.MigrationConfig.CurrentDestinationWeb = new SKWebInfo(
                                                   this.SourceExplorer.SiteUrl.EndsWith("/") ? this.SourceExplorer.SiteUrl : this.SourceExplorer.SiteUrl + "/",
                                                   this.SourceExplorer.SiteName, this.SourceExplorer.WebId);
                this.MigrationConfig.Template = null;
                this.MigrationConfig.SiteTemplateMappings = null;
                this.MigrationConfig.CancellationToken = this.CancelSource.Token;
                this.MigrationConfig.cts = this.CancelSource;
                // The module passed here survives GenerateReport's Save step, which keeps
                // BulkImport.
                this.MigrationConfig.InitializeReport(MigrationSessionType.MigrateSPHub, MigrationModule.BulkImport);
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Save,
                });
                await this.SetRootSiteUrl();
                this.BlockingCollectionHandle = Task.Run(this.StartListening);
                using (var skMigrator = this.MigrationBaseFactory.GetInstance<ISKBulkEditImport>())
                {
                    // Runs on the thread pool like the update path; the item explorer is refreshed
                    // in finally.
                    await Task.Run(() => skMigrator.StartBulkEditImport(
                            this._selectedFilePath,
                            this.SourceItemsExplorer.CurrentList,
                            this.SourceItemsExplorer.SiteUrl,
                            this.SourceItemsExplorer.ViewDetail?.ViewId,
                            this._bulkEditTemplate,
                            this._excelManager));
                }

                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogInfoMessage($"StartImportBulkEdit: Operation cancelled by user");
                this.MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogException(ex, "");
                this.MigrationStatus = MigrationStatus.Crashed;
            }
            finally
            {
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Update,
                });
                this.NotifyMigrationCompleted();
                this.EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                await this.SourceItemsExplorer.RefreshCollection();
                this.ShowMigrationCompletionDialog(ActionType.Import);
                this.CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Same sequence, with the report initialized as BulkExport and saved with ControlType
        /// Excel. The export migrator is awaited directly and returns a success flag; false ends as
        /// Crashed even when nothing throws. Unlike the other two paths, finally does not refresh
        /// the item list.
        /// </summary>
        public async Task StartExportBulkEdit()
        {
            try
            {
                var isSuccess = true;
                this.PrepareForMigration();
                this.MigrationConfig.ActionType = this.ActionType;
                this.MigrationConfig.CurrentSourceWeb = this.MigrationConfig.CurrentDestinationWeb = new SKWebInfo(
                                                   this.SourceExplorer.SiteUrl.EndsWith("/") ? this.SourceExplorer.SiteUrl : this.SourceExplorer.SiteUrl + "/",
                                                   this.SourceExplorer.SiteName, this.SourceExplorer.WebId);
                this.MigrationConfig.Template = null;
                this.MigrationConfig.SiteTemplateMappings = null;
                this.MigrationConfig.CancellationToken = this.CancelSource.Token;
                this.MigrationConfig.cts = this.CancelSource;
                this.MigrationConfig.InitializeReport(MigrationSessionType.MigrateSPHub, MigrationModule.BulkExport);
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Save,
                    ControlType = SharePointSiteObject.Excel,
                });
                await this.SetRootSiteUrl();
                // With no selected rows the index falls back to 0 and the ID list below is null.
                var iDColumnIndex = this.SourceItemsExplorer.SelectedResources.Count > 0 ? this.SourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID") : 0;
                var selectedItems = this.SourceItemsExplorer.SelectedResources.Count > 0 ? this.SourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList() : null;
                this.BlockingCollectionHandle = Task.Run(this.StartListening);
                using (var skMigrator = this.MigrationBaseFactory.GetInstance<ISKBulkEditExport>())
                {
                    // isSuccess stays true only if the export reports success; the catch blocks
                    // set their own status and never read it.
                    isSuccess = await skMigrator.StartBulkEditExport(
                            selectedItems,
                            this.SourceItemsExplorer.CurrentList,
                            this.SourceItemsExplorer.SiteUrl,
                            this.SourceItemsExplorer.ViewDetail.ViewId,
                            this._bulkEditTemplate,
                            this._selectedFilePath);
                }

                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                // A false result overrides the status the config would give.
                if (!isSuccess)
                    this.MigrationStatus = MigrationStatus.Crashed;
                else
                    this.SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogInfoMessage($"StartExportBulkEdit: Operation cancelled by user");
                this.MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.FinishAddItems();
                await this.BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogException(ex, "");
                this.MigrationStatus = MigrationStatus.Crashed;
            }
            finally
            {
                await this.GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Update,
                });
                this.NotifyMigrationCompleted();
                this.EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                this.ShowMigrationCompletionDialog(ActionType.Import);
                this.CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Acts only on this tab's messages. It builds an item explorer for the chosen list, using
        /// content that SPContentFactory creates for the explorer's connection and the message's
        /// site URL. It then hides the resource explorer, which re-raises the Can* properties, and
        /// disables the connection dropdown while items are shown.
        /// </summary>
        public void Handle(FetchListItemsMessage message)
        {
            if (this.ViewModelId == message.ViewModelId)
            {
                this.SourceItemsExplorer = new Controls.ListItemExplorerViewModel(
                    this.MigrationBaseFactory,
                    this.EventAggregator,
                    this.SPContentFactory.
                        Invoke(this.SourceExplorer.Connection, message.CurrentSiteUrl, this.MigrationBaseFactory),
                    message.List,
                    ExplorerPosition.Left,
                    this.ViewModelId);

                // Hooked so selection and busy changes in the item grid update the Can*
                // properties.
                this.SourceItemsExplorer.PropertyChanged += this.SourceItemsExplorer_PropertyChanged;
                this.SourceExplorerVisibility = Visibility.Collapsed;
                this.IsSrcConnectionEnabled = false;
            }
        }

        /// <summary>
        /// Returns to the list browser and re-enables the connection dropdown; the item explorer
        /// itself is kept.
        /// </summary>
        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (this.ViewModelId == message.ViewModelId)
            {
                this.SourceExplorerVisibility = Visibility.Visible;
                this.IsSrcConnectionEnabled = true;
            }
        }

        /// <summary>
        /// Ignores null messages and messages for other tabs. For the completion dialog it clears
        /// the cancellation flag and the finished report, so the next run starts without a report.
        /// For the failure dialog it only hides it. For the add-connection dialog it unsubscribes
        /// the dialog from its aggregator and drops it before hiding it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == this.ViewModelId)
            {
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    this.IsCancellationInProgress = false;
                    this.MigrationConfig.Report = null;
                    this.MigrationCompleteDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    this.ActionFailureDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    // Unsubscribe must happen before the aggregator reference is cleared on the
                    // next line, since it needs that aggregator.
                    this.AddConnectionDialogViewModel.EventAggregator.Unsubscribe(this.AddConnectionDialogViewModel);
                    this.AddConnectionDialogViewModel.EventAggregator = null;
                    this.AddConnectionDialogViewModel = null;
                    this.AddConnectionDialogVisibility = Visibility.Collapsed;
                }
            }
        }
    }
}

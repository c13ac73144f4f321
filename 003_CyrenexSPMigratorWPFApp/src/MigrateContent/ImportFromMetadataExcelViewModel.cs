/*
 * Runs a tab that moves metadata between local storage and SharePoint in one of two modes chosen
 * by IsImportToSP. Import reads a chosen worksheet of an Excel workbook into the items of an open
 * SharePoint list; export walks selected local files and folders and writes their details into a
 * new .xlsx workbook. Choosing a target connection rebuilds TargetExplorer, and opening a list
 * there arrives as FetchListItemsMessage and creates TargetItemsExplorer. Browsing a workbook
 * fills Sheets, and choosing a sheet fills ColumnNames. CanImport gates the run, which goes
 * CheckNotifications, then Import's options dialog, then ScheduleMigration or StartMigration.
 * Import must store the dialog's template and copy-options messages before StartMigration,
 * GenerateReport, CancelIfRequested or the export naming code read them.
 */
using Autofac;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog;
using Cyrenex.SPMigrator.WPF.App.Extensions;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ZetaLongPaths;

//[CI] Feature: Import / Export Metadata from Excel
namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Each of the three handled messages is acted on only when its ViewModelId matches this tab's,
    /// so several open tabs can share one event aggregator.
    /// </summary>
    public class ImportFromMetadataExcelViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>
    {
        #region Properties

        #region Private Properties

        /// <summary>
        /// Set from the options dialog's Data in Import and read for turbo and silent-mode
        /// behaviour by GenerateReport, StartMigration and CancelIfRequested, so it must be
        /// non-null before a run starts; ReleaseMigrationResources clears it.
        /// </summary>
        private SKModels.MessageType.ContentMigrationTemplateMessage _cmTemplateMessage { get; set; }
        /// <summary>
        /// Set from the options dialog's ExtraData in Import; its CanAllowSpecialChars and
        /// ReplaceWith values drive the name sanitising in the export tree builders, and it is
        /// handed to both migrators and to the scheduled item.
        /// </summary>
        private SKModels.MessageType.ImportCopyOptionsMessage _importCopyOptionsMessage { get; set; }

        #endregion Private Properties

        #region Public Properties

        private ResourceExplorerViewModel _targetExplorer;
        private Cyrenex.SPMigrator.Helper.Common.Connection targetConnection = null;
        /// <summary>
        /// A null value or one whose IsNew is true is ignored, leaving the previous connection and
        /// explorer in place.
        /// </summary>
        public Cyrenex.SPMigrator.Helper.Common.Connection TargetConnection

        {
            get => targetConnection;
            set
            {
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    // The child loader reads the targetConnection field when it runs, not when the
                    // lambda is created, so it always loads from whichever connection was stored
                    // last.
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, async (input) => await ResourceExplorerBase
                        .LoadChildren(input, targetConnection, true), targetConnection.SiteUrl, EventAggregator, targetConnection, ResourceExplorerType.Destination, ExplorerPosition.Target, ViewModelId);
                    TargetExplorer.PropertyChanged += TargetExplorer_PropertyChanged;
                    // DisplayName includes the connection's SiteName, so the tab title must be
                    // re-read after the connection changes.
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }

        }

        /// <summary>
        /// Also attached to TargetItemsExplorer when a list is opened, so a busy, error or
        /// selection change in either explorer re-evaluates the import button and the template
        /// menu.
        /// </summary>
        private void TargetExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanImport);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        public ResourceExplorerViewModel TargetExplorer
        {
            get => _targetExplorer;
            set
            {
                _targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
            }
        }

        private FileSystemExplorerViewModel sourceExplorer;
        public FileSystemExplorerViewModel SourceExplorer
        {
            get => sourceExplorer;
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
            }
        }

        /// <summary>
        /// Exists only while a list's items are shown: it is created by
        /// Handle(FetchListItemsMessage) and set to null when the user returns to the sites and
        /// lists view; the import branch of CanImport requires it.
        /// </summary>
        private ListItemExplorerViewModel targetItemsExplorer;
        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get => targetItemsExplorer;

            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        /// <summary>
        /// Collapsed means the list items pane has replaced the site explorer; the import branch of
        /// CanImport requires that state.
        /// </summary>
        private Visibility targetExplorerVisibility;
        public Visibility TargetExplorerVisibility
        {
            get => targetExplorerVisibility;

            set
            {
                targetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        /// <summary>
        /// The getter also refreshes TabToolTip as a side effect. With no connection the title is
        /// "My Computer - " plus Constant.Target; with a connection whose SiteName is "HR" it is
        /// "My Computer - HR", and the tooltip is ImportMetadataExcelToSharePoint, a line break,
        /// then that title.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var targetName = TargetConnection == null ? Constant.Target : TargetConnection.SiteName;
                string title = "My Computer" + " - " + targetName;
                TabToolTip = SKConstant.ImportMetadataExcelToSharePoint + "\r\n" + title;
                return title;
            }
        }

        private bool isMigrtaionInProgress;
        /// <summary>
        /// Setting this re-evaluates both the play button and the template menu, since neither may
        /// start while a run is active.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get
            {
                return isMigrtaionInProgress;
            }
            set
            {
                isMigrtaionInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        #region CanImport Logic

        /// <summary>
        /// Import mode needs a source column, a target-path column unless the default path is used,
        /// a file-name column unless default names are used, and an open list pane that is idle and
        /// free of errors. Export mode needs source selections made below the "My Computer" root
        /// and a target node whose type is not File, ListItem, Folder or List, so a DocumentLibrary
        /// node passes. Both modes need no run in progress.
        /// </summary>
        public bool CanImport
        {
            get
            {
                if (IsImportToSP)
                {
                    // The null check on TargetItemsExplorer comes before its IsBusy and HasErrors
                    // reads, so short-circuit evaluation keeps a closed items pane from throwing;
                    // SelectedSrcColName is checked only against null.
                    return SelectedSrcColName != null && (IsDefaultTargetPath || !string.IsNullOrEmpty(SelectedTargetColName)) &&
                           (CanConsiderDefaultFileNme || !string.IsNullOrEmpty(SelectedColNameForFileNames)) &&
                           TargetItemsExplorer != null && TargetExplorerVisibility == Visibility.Collapsed &&
                           !IsMigrationInProgress && !TargetItemsExplorer.IsBusy && !TargetItemsExplorer.HasErrors;
                }
                else
                {
                    return SourceExplorer != null && SourceExplorer.ActiveParent != "My Computer" && SourceExplorer.SelectedResourcesCount > 0
                         && TargetExplorer != null && TargetExplorer.SelectedResources.Count > 0 && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.File
                         && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.SharePointListItem && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.Folder
                         && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.List && !IsMigrationInProgress && !TargetExplorer.IsBusy && !TargetExplorer.HasErrors;
                }
            }
        }
        #endregion CanImport Logic

        /// <summary>
        /// Switching modes relabels the play button tooltip (Import or Export) and clears any shown
        /// error; clearing HasErrors does not hide the browse prompt.
        /// </summary>
        private bool isImportToSP;
        public bool IsImportToSP
        {
            get { return isImportToSP; }
            set
            {
                isImportToSP = value;
                PlayBtnToolTip = value ? Constant.Import : Constant.Export;
                HasErrors = false;
                NotifyOfPropertyChange(() => IsImportToSP);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        /// <summary>
        /// Visible shows the prompt to pick a workbook; BrowseExcelFile collapses it after a
        /// successful pick, and HasErrors = true or Refresh shows it again.
        /// </summary>
        private Visibility browseFileVisibility;
        public Visibility BrowseFileVisibility
        {
            get => browseFileVisibility;

            set
            {
                browseFileVisibility = value;
                NotifyOfPropertyChange(() => BrowseFileVisibility);
            }
        }

        private string selectedFileName;
        public string SelectedFileName
        {
            get => selectedFileName;
            set
            {
                selectedFileName = value;
                NotifyOfPropertyChange(() => SelectedFileName);
            }
        }

        /// <summary>
        /// Full path returned by the open dialog, while SelectedFileName holds only the short name
        /// for display; FillSheetColumns, StartMigration and ScheduleMigration read this path.
        /// </summary>
        private string _selectedFilePath { get; set; }

        private BindableCollection<string> columnNames;
        public BindableCollection<string> ColumnNames
        {
            get => columnNames;
            set
            {
                columnNames = value;
                NotifyOfPropertyChange(() => ColumnNames);
            }
        }

        private string selectedSrcColName;
        public string SelectedSrcColName
        {
            get => selectedSrcColName;
            set
            {
                selectedSrcColName = value;
                NotifyOfPropertyChange(() => SelectedSrcColName);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        private string selectedDestColName;
        public string SelectedTargetColName
        {
            get => selectedDestColName;
            set
            {
                selectedDestColName = value;
                NotifyOfPropertyChange(() => SelectedTargetColName);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        /// <summary>
        /// Setting this to either value clears SelectedTargetColName, so toggling the default path
        /// always discards an earlier column choice.
        /// </summary>
        private bool isDefaultTargetPath;
        public bool IsDefaultTargetPath
        {
            get => isDefaultTargetPath;

            set
            {
                isDefaultTargetPath = value;
                SelectedTargetColName = null;
                NotifyOfPropertyChange(() => IsDefaultTargetPath);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        private string selectedColNameForFileNames;
        public string SelectedColNameForFileNames
        {
            get => selectedColNameForFileNames;
            set
            {
                selectedColNameForFileNames = value;
                NotifyOfPropertyChange(() => SelectedColNameForFileNames);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        private bool canConsiderDefaultFileNme;
        /// <summary>
        /// Like IsDefaultTargetPath, any assignment clears the chosen file-name column.
        /// </summary>
        public bool CanConsiderDefaultFileNme
        {
            get => canConsiderDefaultFileNme;

            set
            {
                canConsiderDefaultFileNme = value;
                SelectedColNameForFileNames = null;
                NotifyOfPropertyChange(() => CanConsiderDefaultFileNme);
                NotifyOfPropertyChange(() => CanImport);
            }
        }

        private string playBtnToolTip;
        public string PlayBtnToolTip
        {
            get => playBtnToolTip;

            set
            {
                playBtnToolTip = value;
                NotifyOfPropertyChange(() => PlayBtnToolTip);
            }
        }

        /// <summary>
        /// Lists files and subdirectories for the recursive export walk in
        /// IterateFileSystemFolders, yielding ZlpFileInfo items.
        /// </summary>
        private Services.FileSystem.IZetaFileSystemManager _zetaFileSystemManager { get; set; }

        private BindableCollection<string> sheets;
        public BindableCollection<string> Sheets
        {
            get => sheets;
            set
            {
                sheets = value;
                NotifyOfPropertyChange(() => Sheets);
            }
        }

        /// <summary>
        /// A non-empty value starts FillSheetColumns, which reads this property after the field has
        /// been set and so loads the new sheet; null or empty, as BrowseExcelFile sets, loads
        /// nothing and leaves ColumnNames as it was.
        /// </summary>
        private string selectedSheetName;
        public string SelectedSheetName
        {
            get => selectedSheetName;

            set
            {
                selectedSheetName = value;
                if (!string.IsNullOrEmpty(value)) FillSheetColumns();
                NotifyOfPropertyChange(() => SelectedSheetName);
            }
        }

        /// <summary>
        /// Output path picked in BrowseToCreateExcelFile and passed to every ExcelGenerator call of
        /// an export run.
        /// </summary>
        private string _exportFileName { get; set; }

        private string errorMsg;
        public string ErrorMsg
        {
            get => errorMsg;

            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }

        /// <summary>
        /// Setting true also shows the browse prompt again so the user can pick another workbook;
        /// setting false leaves that visibility unchanged.
        /// </summary>
        private bool hasErrors;
        public bool HasErrors
        {
            get => hasErrors;

            set
            {
                hasErrors = value;
                if (value) BrowseFileVisibility = Visibility.Visible;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        private IExcelManager _excelManager { get; set; }

        /// <summary>
        /// Unlike CanImport, this ignores error state and the items pane, needing only a target
        /// explorer that is idle while no run is active.
        /// </summary>
        public bool CanShowTemplateMenu => TargetExplorer != null && !IsMigrationInProgress && !TargetExplorer.IsBusy;

        #endregion Public Properties

        #endregion public Properties

        #region CTOR and raise PropertyChanged

        /// <summary>
        /// Several assignments here run setters with side effects, so their order sets the starting
        /// state.
        /// </summary>
        public ImportFromMetadataExcelViewModel(ILifetimeScope scope,
            IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager,
            MetroDialogManager.IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator,
            IFileSystemManager fileSystemManager,
            IResourceExplorerBase resourceExplorerBase,
            IMigrationHistoryManager migrationHistoryManager
            )
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // The chained assignment gives the shared configuration and this screen the same
            // module value.
            MigrationConfig.MigrationModule
                = MigrationModule = MigrationModule.ImportMetadataExcel;
            // These two services come from the Caliburn.Micro IoC container rather than from
            // constructor parameters.
            _zetaFileSystemManager = IoC.Get<Services.FileSystem.IZetaFileSystemManager>();
            _excelManager = IoC.Get<IExcelManager>();
            EventAggregator.Subscribe(this);
            // Sets the play button tooltip to Import as a side effect of the setter.
            IsImportToSP = true;
            TargetExplorerVisibility = BrowseFileVisibility = Visibility.Visible;
            // Both setters also clear the target-path and file-name column selections, so the
            // screen starts using default paths and names.
            CanConsiderDefaultFileNme = IsDefaultTargetPath = true;
            SourceExplorer = new FileSystemExplorerViewModel(fileSystemManager, eventAggregator, ViewModelId,
                ExplorerPosition.Source, MigrationModule.ImportMetadataExcel, MigrationConfig) { AllowMultiResourceSelection = true };
            // Source selection changes drive the export branch of CanImport.
            SourceExplorer.PropertyChanged += SourceExplorer_PropertyChanged;
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.DestinationExplorer, EventAggregator, ViewModelId);
            // Choosing a connection in the dropdown flows through TargetConnectionSelected into
            // the TargetConnection setter.
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
        }

        #endregion CTOR and raise PropertyChanged

        #region Override Methods

        /// <summary>
        /// Drops the explorers' large collections and detaches this screen's handlers before the
        /// references are nulled, so the explorers no longer call back into a released screen; base
        /// cleanup runs last.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (SourceExplorer != null)
            {
                SourceExplorer.RawResourceList = SourceExplorer.ResourceList = null;
                SourceExplorer.PropertyChanged -= SourceExplorer_PropertyChanged;
            }
            if(TargetExplorer != null)
            {
                TargetExplorer.RawResources = null; TargetExplorer.Resources = null;
                TargetExplorer.PropertyChanged -= TargetExplorer_PropertyChanged;
            }
            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = TargetItemsExplorer.BindedItems = null;
                TargetItemsExplorer.PropertyChanged -= TargetExplorer_PropertyChanged;
            }
            TargetItemsExplorer = null;
            if (TargetConnectionExplorer != null) TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
            SourceExplorer = null;
            TargetExplorer = null;
            base.ReleaseResources();
        }

        /// <summary>
        /// Clears per-run state only: the export tree and both dialog results, so a later run has
        /// to pass through Import's dialog again.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            FileSystemTree = null;
            _cmTemplateMessage = null;
            _importCopyOptionsMessage = null;
            base.ReleaseMigrationResources();
        }

        #endregion  Override Methods

        #region sp explorer

        /// <summary>
        /// HasErrors = true also brings the browse prompt back.
        /// </summary>
        private void PrepareExceptionDetails(string message)
        {
            ErrorMsg = message;
            HasErrors = true;
        }

        /// <summary>
        /// Flat list of export entries rebuilt by PopullateDirectoryDictionary; folder children
        /// point to their parent through ParentId, and StartMigration sends it to the exporter in
        /// slices.
        /// </summary>
        private List<SKFileSystemTree> FileSystemTree = null;


        /// <summary>
        /// Runs as async void from the SelectedSheetName setter, so it catches every failure
        /// itself, logs it and shows the message instead of letting it escape.
        /// </summary>
        private async void FillSheetColumns()
        {
            try
            {
                IsBusy = true;
                var columns = await _excelManager.GetExcelColumnsAsync(_selectedFilePath, SelectedSheetName);
                ColumnNames = new BindableCollection<string>(columns);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                PrepareExceptionDetails(SKHelper.GetExceptionMessage(ex));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ignored while a run is in progress or when the dropdown holds no connection.
        /// </summary>
        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            if (MigrationStatus != MigrationStatus.InProgress && TargetConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                // The TargetConnection setter rebuilds TargetExplorer from this value.
                MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
                // Cleared so that StartMigration loads the saved mappings for the new connection
                // instead of reusing the previous site's mappings.
                PeopleOrGroupMappings = null;
            }
        }

        /// <summary>
        /// Any source explorer property change re-evaluates the export branch of CanImport.
        /// </summary>
        private void SourceExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanImport);
        }

        #endregion

        #region Import Options

        /// <summary>
        /// In New mode it stamps the report with this module, the tab's ViewModelId as correlation
        /// id and the turbo flag from _cmTemplateMessage, saves it and keeps it as
        /// CurrentMigrationSession. In other modes it updates the stored report, first marking it
        /// aborted when IsDataLow is true.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            if (e.SaveMode == SaveMode.New)
            {
                e.Report.Module = MigrationModule.ImportMetadataExcel;
                e.Report.CorrelationId = ViewModelId;
                e.Report.IsTurboMode = _cmTemplateMessage.IsTurboEnabled;
                await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                CurrentMigrationSession = e.Report;
            }
            else
            {
                if (IsDataLow) e.Report.Status = MigrationConclusion.MigrationAborted;
                await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
            }
        }

        /// <summary>
        /// Clears the shown error and shows the browse prompt again; the previously chosen
        /// workbook, sheet and columns are kept.
        /// </summary>
        public void Refresh()
        {
            HasErrors = false;
            BrowseFileVisibility = Visibility.Visible;
        }

        #endregion Import Options

        #region Migration

        /// <summary>
        /// The source content object is built with no connection or URL and the target one from
        /// TargetConnection and TargetExplorer.SiteUrl; TargetExplorer is non-null whenever
        /// CanShowTemplateMenu allowed the menu.
        /// </summary>
        public async void ShowTemplateMenu()
        {
            if (!IsMigrationInProgress)
            {
                var mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator,
                    SPContentFactory.Invoke(null, null, MigrationBaseFactory),
                    SPContentFactory.Invoke(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory),
                    MigrationBaseFactory, 0, true)
                {
                    MigrationConfig = MigrationConfig
                };
                await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
        }

        private List<SKPeopleOrGroupInfo> GetSavedPeopleOrGroupMappings()
        {
            // The lookup key is RootSiteUrl with a trailing "/" added only when missing, so a root
            // URL stored with or without the slash finds the same saved entry; when nothing is
            // saved the result and PeopleOrGroupMappings are null.
            var peopleOrGroupMappings = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, TargetConnection.RootSiteUrl + (TargetConnection.RootSiteUrl.EndsWith("/") ? "" : "/"))?.UserOrGroupMappings;
            PeopleOrGroupMappings = peopleOrGroupMappings;
            return peopleOrGroupMappings;
        }

        /// <summary>
        /// Entry point for both the play button and a drop. It stops if the low-disk-space check
        /// returns false. In import mode it looks on a background thread for email notifications,
        /// event receivers or workflows on the open list and, when any is enabled, requires the
        /// user to confirm with Ok before Import runs. Export mode goes straight to Import.
        /// Failures are only logged.
        /// </summary>
        public async void CheckNotifications()
        {
            if (!await CheckAndShowLowDiskSpaceWarningDialog()) return;
            try
            {
                if (IsImportToSP)
                {
                    IsBusy = true;
                    // FindPitFalls runs through Task.Run so the remote call does not block the UI
                    // thread.
                    SKPitfall skPitfall = await Task.Run(() => SPContentFactory.Invoke(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).FindPitFalls(TargetItemsExplorer.CurrentList.ID));
                    if (skPitfall != null && (skPitfall.IsEmailNotificationEnabled || skPitfall.IsEventRecieverEnabled ||
                        skPitfall.IsWorkflowEnabled))
                    {
                        var emailNotificationDialog = new EmailNotificationDialogViewModel(skPitfall, ViewModelId);
                        ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(emailNotificationDialog, this);
                        if (dialogResult.Result == MetroDialogResult.Ok)
                            await Import();
                    }
                    else
                    {
                        await Import();
                    }
                }
                else
                {
                    await Import();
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

        /// <summary>
        /// Returns at once if a run is active. The options dialog targets the list open in the
        /// items pane for import, or the node selected in the site explorer for export, and gets
        /// the workbook's column names only in import mode. On Ok it stores the dialog's Data and
        /// ExtraData, then schedules or runs; export first asks for an output file. Any other
        /// result leaves the stored messages as they were.
        /// </summary>
        public async Task Import()
        {
            try
            {
                if (IsMigrationInProgress)
                    return;
                IsBusy = true;
                ActionType = ActionType.Import;
                ContentMigrationInputPackage inputPackage = new ContentMigrationInputPackage()
                {
                    TargetConnection = TargetConnection,
                    TargetList = IsImportToSP ? TargetItemsExplorer.CurrentList : TargetExplorer.SelectedResource.Resource
                };
                MigrationConfig.ActionType = ActionType;
                // The turbo button is offered only with an Azure connection and an on-premises
                // target.
                var propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory, EventAggregator, inputPackage, ViewModelId, MigrationModule.ImportMetadataExcel, IsImportToSP ? ColumnNames.ToList() : null)
                {
                    ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises
                };

                // Export hides the default-copy, anomalies and character-limit sections, relabels
                // the button Export and never offers turbo.
                if (!IsImportToSP)
                {
                    propertyTemplateDialog.DefaultCopyVisibility
                    = propertyTemplateDialog.AnomaliesVisibility
                    = propertyTemplateDialog.LimitCharectersVisibility = Visibility.Collapsed;
                    propertyTemplateDialog.ButtonText = Constant.Export;
                    propertyTemplateDialog.ShowTurboButton = false;
                }

                ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                    _importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
                    if (propertyTemplateDialog.IsScheduledMigration)
                        await ScheduleMigration(propertyTemplateDialog);
                    else
                    {
                        if (IsImportToSP) await StartMigration();
                        else BrowseToCreateExcelFile();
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
            }
        }
        #endregion

        #region Import From Excel

        /// <summary>
        /// A confirmed pick resets both default flags and clears sheet and column selections so
        /// nothing from the previous workbook survives, then loads the new workbook's sheet names;
        /// columns stay empty until a sheet is chosen. A cancelled dialog changes nothing, and a
        /// load failure shows its message and reopens the browse prompt.
        /// </summary>
        public async void BrowseExcelFile(bool isChange = false)
        {
            try
            {
                IsBusy = true;
                var dialog = new OpenFileDialog();
                dialog.FilterSpreadSheets();
                if (dialog.ShowDialog() == true)
                {
                    IsDefaultTargetPath = CanConsiderDefaultFileNme = true;
                    // The chained assignment runs right to left; a null sheet name does not
                    // trigger FillSheetColumns.
                    SelectedSrcColName = SelectedSheetName = SelectedTargetColName = null;
                    ColumnNames = null;
                    BrowseFileVisibility = Visibility.Collapsed;
                    SelectedFileName = dialog.SafeFileName;
                    _selectedFilePath = dialog.FileName;
                    Sheets = new BindableCollection<string>(await _excelManager.GetExcelSheetsAsync(_selectedFilePath));
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                PrepareExceptionDetails(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion Import From Excel

        #region Export To Excel

        /// <summary>
        /// Rebuilds FileSystemTree from the source selection on each call. Selected items other
        /// than folders and the listed drive types become file entries whose Url is just the
        /// sanitised name, and selected folders become entries with Url "/" plus the name. Unless
        /// isScheduled is true, each folder's contents are walked first, so descendants come before
        /// their top-level folder in the list. A failure on one item is logged and the rest still
        /// run.
        /// </summary>
        public void PopullateDirectoryDictionary(bool isScheduled = false)
        {
            try
            {
                FileOrFolderPermission readAccessPermission = new FileOrFolderPermission();
                FileSystemTree = null; FileSystemTree = new List<SKFileSystemTree>();
                // Drive entries (local, mapped, CD-ROM, removable) match neither this filter nor
                // the folder filter below, so they never enter the tree.
                var fileSystemFiles = SourceExplorer.SelectedResources.Where(res => res.Type != Constant.FileFolder && res.Type != "Local Disk" && res.Type != "Mapped Drive" && res.Type != "CD-ROM" && res.Type != "Removable Disk").ToList();
                foreach (var file in fileSystemFiles)
                {
                    try
                    {
                        // With CanAllowSpecialChars set, special characters are replaced first
                        // using ReplaceWith and the destination SP version; the result then goes
                        // through SKHelper.Replace with "vti_" and ReplaceWith, or "_" when
                        // ReplaceWith is empty. Name keeps the original extension, and the
                        // untouched name is kept in NameWithOutExtension and SourceItemTitle.
                        var nameWithoutExtension = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? file.NameWithoutExtension.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                            : file.NameWithoutExtension, "vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
                        var name = nameWithoutExtension + file.Extension;
                        try
                        {
                            System.IO.FileInfo info = new System.IO.FileInfo(file.Path);
                            // A file without read access is logged as an Access Denied failure and
                            // skipped; if the check itself throws, the error is logged and the
                            // file is still added.
                            if (!readAccessPermission.HasAccess(info, System.Security.AccessControl.FileSystemRights.Read))
                            {
                                LogError(file.Name, "Access Denied", SharePointSiteObject.FileSystemFile);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            MigrationConfig.Logger.LogException(ex);
                        }

                        FileSystemTree.Add(new SKFileSystemTree
                        {
                            FullUrl = file.Path,
                            Name = name,
                            Url = name,
                            Type = SharePointSiteObject.FileSystemFile,
                            ID = Convert.ToString(Guid.NewGuid()),
                            Size = Convert.ToDouble(file.Size),
                            Created = Convert.ToString(file.Created),
                            Modified = Convert.ToString(file.Modified),
                            Author = file.CreatedBy,
                            Extension = file.Extension,
                            NameWithOutExtension = file.NameWithoutExtension,
                            SourceItemTitle = file.Name
                        });
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                        LogError(file.Name, ex.Message, SharePointSiteObject.FileSystemFile);
                    }
                }
                var folders = SourceExplorer.SelectedResources.Where(res => res.Type == Constant.FileFolder).ToList();
                foreach (var folder in folders)
                {
                    try
                    {
                        // The id is made before recursion so every child entry can carry it as
                        // ParentId.
                        var id = Convert.ToString(Guid.NewGuid());
                        var name = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? folder.Name.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                            : folder.Name, "vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
                        // Scheduled runs add only the top-level folder entry, without walking its
                        // contents.
                        if (!isScheduled) IterateFileSystemFolders(folder.Path, folder.Name, id);
                        // IsError is checked after the walk because IterateFileSystemFolders can
                        // set it on a selected resource whose name matches an unreadable
                        // subfolder, which then leaves that selection out of the tree.
                        if (!folder.IsError) FileSystemTree.Add(new SKFileSystemTree
                        {
                            FullUrl = folder.Path,
                            Url = string.Empty + "/" + name,
                            Name = name,
                            NameWithOutExtension = folder.Name,
                            SourceItemTitle = folder.Name,
                            Type = SharePointSiteObject.FileSystemFolder,
                            ID = id,
                            Created = Convert.ToString(folder.Created),
                            Modified = Convert.ToString(folder.Modified)
                        });
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Recursively adds the files and then the subfolders under folderPath to FileSystemTree,
        /// giving each entry parentId and skipping System or Hidden items. Where sanitising leaves
        /// names unchanged, a walk of "Docs" gives file a.txt the Url "Docs/a.txt" and subfolder
        /// Sub the Url "/Docs/Sub"; the recursion then runs with "Docs/Sub", so b.txt inside it
        /// gets "Docs/Sub/b.txt".
        /// </summary>
        private void IterateFileSystemFolders(string folderPath, string parentFolderUrl, string parentId)
        {
            var readAccessPermission = new FileOrFolderPermission();
            List<ZlpFileInfo> files = new List<ZlpFileInfo>();
            files = _zetaFileSystemManager.GetFiles(folderPath).Where(s => !s.Attributes.HasFlag(System.IO.FileAttributes.System) && !s.Attributes.HasFlag(System.IO.FileAttributes.Hidden)).ToList();
            // The whole parent path is sanitised at the start of every call, including the raw
            // subfolder name appended by the caller.
            parentFolderUrl = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? parentFolderUrl.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                           : parentFolderUrl, "vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
            foreach (var file in files)
            {
                try
                {
                    // Entries the listing flagged as errored are skipped without a log entry.
                    if (file.IsError)
                    {
                        continue;
                    }
                    try
                    {
                        if (!readAccessPermission.HasAccess(file.ToBuiltIn(), System.Security.AccessControl.FileSystemRights.Read))
                        {
                            LogError(file.Name, "Access Denied", SharePointSiteObject.FileSystemFile);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                    }

                    var nameWithoutExtension = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? file.NameWithoutExtension.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                            : file.NameWithoutExtension, "vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);
                    var name = nameWithoutExtension + file.Extension;
                    FileSystemTree.Add(new SKFileSystemTree
                    {
                        FullUrl = file.FullName,
                        Name = name,
                        Url = parentFolderUrl + "/" + name,
                        Type = SharePointSiteObject.FileSystemFile,
                        ID = Convert.ToString(Guid.NewGuid()),
                        ParentId = parentId,
                        Size = Convert.ToDouble(file.Length),
                        Created = Convert.ToString(file.CreationTime),
                        Modified = Convert.ToString(file.LastWriteTime),
                        Author = file.GetOwner(),
                        Extension = file.Extension,
                        NameWithOutExtension = file.NameWithoutExtension,
                        SourceItemTitle = file.Name
                    });

                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
            }

            var fsFolders = _zetaFileSystemManager.GetSubdirectories(folderPath).Where(s => !s.Attributes.HasFlag(System.IO.FileAttributes.System) && !s.Attributes.HasFlag(System.IO.FileAttributes.Hidden)).ToList();
            foreach (var folder in fsFolders)
            {
                if (folder.IsError)
                {
                    // The selected resource is matched by name alone, then the folder is logged as
                    // failed and its contents are not walked.
                    var sourceFolder = SourceExplorer.SelectedResources.FirstOrDefault(s => s.Name == folder.Name);
                    if (sourceFolder != null)
                        sourceFolder.IsError = true;
                    LogError(folder.Name, folder.ErrorMessage, SharePointSiteObject.FileSystemFolder);
                    continue;
                }
                try
                {
                    var id = Convert.ToString(Guid.NewGuid());
                    var name = SKHelper.Replace(_importCopyOptionsMessage.CanAllowSpecialChars ? folder.Name.ReplaceSpecialCharacters(_importCopyOptionsMessage.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                            : folder.Name, "vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_", false, false);

                    // A subfolder's entry is added before its contents, unlike the top-level
                    // folders handled by PopullateDirectoryDictionary.
                    FileSystemTree.Add(new SKFileSystemTree
                    {
                        FullUrl = folder.FullName,
                        Url = "/" + parentFolderUrl + "/" + name,
                        Name = name,
                        NameWithOutExtension = folder.Name,
                        SourceItemTitle = folder.Name,
                        Type = SharePointSiteObject.FileSystemFolder,
                        ID = id,
                        ParentId = parentId,
                        Created = Convert.ToString(folder.CreationTime),
                        Modified = Convert.ToString(folder.LastWriteTime)

                    });
                    // Passes the sanitised parent path with the raw folder name appended; the next
                    // call sanitises the combined string.
                    IterateFileSystemFolders(folder.FullName, parentFolderUrl + "/" + folder.Name, id);
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Records an item as a failed ExportToExcel transfer with Error save mode; with no current
        /// report the report id is Guid.Empty. Its callers are the export tree builders, which run
        /// after StartMigration has initialised the report.
        /// </summary>
        private void LogError(string itemName, string errorMessage, SharePointSiteObject spObject)
        {
            var item = new TransferredItem()
            {
                Date = DateTime.Now,
                Action = MigrateAction.ExportToExcel,
                Details = errorMessage,
                Title = itemName,
                Status = ItemMigrationStatus.Failed,
                SPObject = spObject,
                Type = SKConstant.SiteObjectTypes[spObject]
            };
            MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs()
            {
                Item = item,
                ReportId = MigrationConfig.Report?.Id ?? Guid.Empty,
                SaveMode = SaveMode.Error
            });
        }

        /// <summary>
        /// Does nothing in import mode; in export mode a cancelled save dialog ends the action
        /// without starting a run, and Ok stores the path and starts the export.
        /// </summary>
        public async void BrowseToCreateExcelFile()
        {
            if (!IsImportToSP)
            {
                var dialog = new SaveFileDialog()
                {
                    FileName = "MetadataFile",
                    DefaultExt = ".xlsx",
                    Filter = "Excel documents (.xlsx)|*.xlsx"
                };
                if (dialog.ShowDialog() == true)
                {
                    _exportFileName = dialog.FileName;
                    await StartMigration();
                }
            }
        }

        #endregion
        /// <summary>
        /// Marks the run active, fills MigrationConfig, loads people or group mappings if not
        /// already held, saves a New report, then starts StartListening on a background task before
        /// any items are produced. On every path, success, cancel or failure, FinishAddItems is
        /// called before awaiting that task. The finally block always saves the Complete report,
        /// notifies completion, asks for recent sessions to update, refreshes the list items in
        /// import mode and shows the completion dialog.
        /// </summary>
        private async Task StartMigration()
        {
            try
            {
                IsMigrationInProgress = true;
                PrepareForMigration();
                ActionType = MigrationConfig.ActionType = ActionType.Import;
                MigrationConfig.DestinationConnection = TargetConnection;
                // Import mode uses the workbook path as the source web, export mode the source
                // explorer's current folder.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo(IsImportToSP ? _selectedFilePath : SourceExplorer.ActiveParent, Constant.FileSystem);
                // The destination URL is given a trailing "/" only when it lacks one.
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                // Turbo applies only to imports whose options enabled it.
                MigrationConfig.IsTurbo = IsImportToSP && _cmTemplateMessage.IsTurboEnabled;
                MigrationConfig.InitializeReport(MigrationSessionType.Default);
                MigrationConfig.Report.SourceUrl = SourceExplorer.ActiveParent;
                MigrationConfig.Report.SourceName = Constant.Excel;
                // Saved mappings are read on a background thread only when none are held, for
                // example after a connection change cleared them.
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await Task.Run(() => GetSavedPeopleOrGroupMappings());
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.New, ControlType = SharePointSiteObject.DocumentLibrary });
                await SetRootSiteUrl();
                BlockingCollectionHandle = Task.Run(StartListening);
                if (IsImportToSP)
                {
                    MigrationConfig.SubModule = MigrationSubModule.ImportExcelMetadataToSP;
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKImportFilesByPath>())
                    {
                        // The migrator is disposed by the using block when the import finishes or
                        // throws.
                        await skMigrator.StartImportFilesByPathToSp(_selectedFilePath, SelectedSheetName, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, SelectedSrcColName, SelectedTargetColName, SelectedColNameForFileNames, _cmTemplateMessage, _importCopyOptionsMessage, _excelManager);
                    }
                }
                else
                {
                    MigrationConfig.SubModule = MigrationSubModule.ExportMetadataToExcel;
                    // Building the tree touches the file system, so it runs off the UI thread
                    // before any export starts.
                    await Task.Run(() => PopullateDirectoryDictionary());
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKExportFilesInfoToExcel>())
                    {
                        var itemsPerSheet = SKConstant.ExportLimitPerSheet;
                        // Ceiling division: for example, 2500 entries with a per-sheet limit of
                        // 1000 give 2 + 1 = 3 batches of 1000, 1000 and 500. An empty tree gives 0
                        // batches, and no workbook is written.
                        var noOfLoops = FileSystemTree.Count / itemsPerSheet + (FileSystemTree.Count % itemsPerSheet == 0 ? 0 : 1);
                        bool firstTime = true;
                        for (int i = 0; i < noOfLoops; i++)
                        {
                            // Each batch is the next slice of the tree in order, skipping the
                            // entries already sent.
                            DataTable result = await skMigrator.StartFsExportToExcel(FileSystemTree.Skip(i * itemsPerSheet).Take(itemsPerSheet).ToList(), TargetExplorer.SelectedResource.Resource, _importCopyOptionsMessage, _cmTemplateMessage);
                            if (result != null)
                                result.TableName = Constant.ExcelSheetName;
                            using (var excelGenerator = new ExcelGenerator())
                            {
                                // firstTime is true for the first batch only, so
                                // ExportDataTableToExcel can tell the first write to the file from
                                // later ones; a null result is still passed on.
                                await Task.Run(() => excelGenerator.ExportDataTableToExcel(result, _exportFileName, firstTime));
                                firstTime = false;
                            }
                        }
                    }
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartMigration: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Aborted;

                // Only a cancel raised by CancelIfRequested's silent-mode behaviour goes through
                // CnvrtStartedToCancel.
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Complete, ControlType = SharePointSiteObject.DocumentLibrary });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                if (IsImportToSP && TargetItemsExplorer != null) await TargetItemsExplorer.RefreshCollection();
                ShowMigrationCompletionDialog(ActionType.Import);
            }
        }

        /// <summary>
        /// Re-checks CanImport, then for a target using modern site authentication only shows a
        /// warning and saves nothing. Otherwise it fills MigrationConfig as StartMigration does and
        /// stores a pending ScheduledItem holding the serialized configuration, copy options and
        /// Excel selections. The result dialog reports success unless saving threw, and only
        /// success publishes UpdateScheduledMigrationsMessage.
        /// </summary>
        private async Task ScheduleMigration(PropertyTemplateDialogViewModel propertyTemplateDialog)
        {
            if (CanImport)
            {
                if (TargetConnection.AuthenticationType == AuthenticationType.ModernSiteAuthentication)
                {
                    var messageDialog =
                      new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg, Constant.Ok, DialogButtons.Ok);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
                else
                {
                    bool savedToSchedule = true;
                    try
                    {
                        IsBusy = true;
                        // A new token source for this job, whose token the serialized
                        // configuration carries.
                        CancelSource = new System.Threading.CancellationTokenSource();
                        MigrationConfig.ActionType = ActionType.Import;
                        MigrationConfig.DestinationConnection = TargetConnection;
                        MigrationConfig.SubModule = MigrationSubModule.ImportExcelMetadataToSP;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(IsImportToSP ? _selectedFilePath : SourceExplorer.ActiveParent, Constant.FileSystem);
                        MigrationConfig.CurrentDestinationWeb =
                            new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                        MigrationConfig.IsTurbo = IsImportToSP && _cmTemplateMessage.IsTurboEnabled;
                        MigrationConfig.Template = null;
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource; MigrationConfig.SiteTemplateMappings = null;
                        await SetRootSiteUrl();
                        // Holds the workbook path, sheet, target resource id, list folder and
                        // chosen columns, so the scheduled job can repeat the same import.
                        var metadataImportOptions = new MetadataExcelImportOptions
                        {
                            SelectedFilePath = _selectedFilePath,
                            SelectedSheetName = SelectedSheetName,
                            TargetResourceId = TargetExplorer.SelectedResource.Resource.ID,
                            TargetItemsUrl = TargetItemsExplorer.FolderUrl,
                            SelectedSourceColumn = SelectedSrcColName,
                            SelectedTargetCoumn = SelectedTargetColName,
                            SelectedColNameForFileNames = SelectedColNameForFileNames,
                            ImportCopyOptions = _importCopyOptionsMessage
                        };
                        ScheduledItem scheduledItem = new ScheduledItem()
                        {
                            Name = propertyTemplateDialog.ScheduleJobConfiguration.ScheduleName,
                            ScheduledDate = propertyTemplateDialog.ScheduleJobConfiguration.ScheduledDate,
                            CreatedOn = DateTime.Now,
                            MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                            SharePointObect = SharePointSiteObject.DocumentLibrary,
                            MigrationModule = MigrationModule.ImportMetadataExcel,
                            MigrationStatus = ScheduledMigrationStatus.Pending,
                            SelectedSourceItems = _selectedFilePath,
                            CopyOptions = _cmTemplateMessage.Serialize(),
                            AditionalInfo = JsonConvert.SerializeObject(metadataImportOptions),
                            ScheduleInterval = propertyTemplateDialog.ScheduleJobConfiguration.SelectedInterval,
                            ScheduleConfig = propertyTemplateDialog.ScheduleJobConfiguration.ScheduleConfig,
                            StartsFrom = propertyTemplateDialog.ScheduleJobConfiguration.StartFrom,
                            EndsOn = propertyTemplateDialog.ScheduleJobConfiguration.EndsOn,
                        };
                        // Jobs with no parent schedule get ParentId 0 and an empty ParentName.
                        if (propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent != null)
                        {
                            scheduledItem.ParentId = propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent.Id;
                            scheduledItem.ParentName = propertyTemplateDialog.ScheduleJobConfiguration.ScheduleParent.Title;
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
                        savedToSchedule = false;
                        MigrationConfig.Logger.LogException(ex);
                    }
                    finally
                    {
                        IsBusy = false;
                        if (savedToSchedule) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                        var messageDialog = new ConfirmDialogViewModel(savedToSchedule ? Constant.Info : Constant.Error, savedToSchedule ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage,
                        Constant.Ok, DialogButtons.Ok);
                        await DialogManager.ShowModalPopup(messageDialog, this);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on import actions, and only until it has cancelled once, because
        /// IsCancelledByBehaviour then makes later calls do nothing. A Failed item is checked
        /// against ErrorBehaviour and any other status against WarningBehaviour; StopMigration
        /// cancels the run's token. For example, a Failed item with ErrorBehaviour set to
        /// StopMigration cancels the run, but the same item under a different ErrorBehaviour does
        /// not.
        /// </summary>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            if (ActionType == ActionType.Import && !IsCancelledByBehaviour)
            {
                if (status == ItemMigrationStatus.Failed ?
                    _cmTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.StopMigration :
                       _cmTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.StopMigration)
                {
                    CancelSource.Cancel(); IsCancellationInProgress = IsCancelledByBehaviour = true;
                }
            }
        }

        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(Dialogs.AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    // Closing the completion dialog clears the finished report and the
                    // cancellation flag so the next run starts clean.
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
        /// Only lists opened on the target side of this tab count. The new items pane uses the
        /// explorer's connection and the site URL carried by the message. Collapsing the site
        /// explorer satisfies the import branch of CanImport, and the destination connection is
        /// locked while a list is open.
        /// </summary>
        public void Handle(FetchListItemsMessage message)
        {
            if(message != null && message.ViewModelId == ViewModelId && message.ExplorerPosition == ExplorerPosition.Target)
            {
                TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory.Invoke(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                    message.List, ExplorerPosition.Target, ViewModelId);
                TargetItemsExplorer.PropertyChanged += TargetExplorer_PropertyChanged;
                TargetExplorerVisibility = System.Windows.Visibility.Collapsed;
                IsDestConnectionEnabled = false;
            }
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if(ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Target)
            {
                // Restores the site explorer, which the import branch of CanImport treats as not
                // ready, and unlocks the destination connection.
                TargetExplorerVisibility = System.Windows.Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        /// <summary>
        /// A drop starts the same path as the play button, but only when CanImport currently allows
        /// it.
        /// </summary>
        public override void Handle(DraggedMessage message)
        {
            if (ViewModelId == message.ViewModelId && CanImport)
            {
                CheckNotifications();
            }
        }
    }
}

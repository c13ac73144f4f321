/*
 * Imports one spreadsheet or CSV file from the local file system into a chosen SharePoint list. It
 * also supplies an attached property that makes a WPF WebBrowser navigate whenever a bound string
 * changes. A file-system explorer on the source side and a SharePoint resource explorer on the
 * destination side report their changes back to the screen as CanImport and CanShowTemplateMenu
 * notifications. The resource explorer is only built once a target connection is chosen. Import
 * checks disk space, fills an input package, shows the import options dialog, then either runs the
 * import at once or saves it as a scheduled item. Event aggregator messages switch the destination
 * pane between the site and list tree and a list-item explorer.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Autofac;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using System.ComponentModel;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Contracts;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System.IO;
using System.Windows;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ImportOptionsDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Services.MigrationHistory;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public static class WebBrowserUtility
    {

        #region Fields
        /// <summary>
        /// Attached string property with a null default; every change runs
        /// BindableSourcePropertyChanged, so binding a URL string makes the browser follow it.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
   DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));
        #endregion

        #region Private Methods

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }
        /// <summary>
        /// The owner is cast straight to WebBrowser, so attaching this property to any other
        /// element type throws an InvalidCastException when the value changes.
        /// </summary>
        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var browser = (System.Windows.Controls.WebBrowser)o;
            browser.Navigate((String)e.NewValue);
        }
        #endregion
    }

    /// <summary>
    /// Screen for the spreadsheet-to-SharePoint import; each message handler acts only when the
    /// message carries this screen's ViewModelId, so several open tabs of this screen do not react
    /// to each other.
    /// </summary>
    public class ImportFromExcelViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>, IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>
    {
        #region Properties
        private Cyrenex.SPMigrator.Helper.Common.Connection targetConnection;
        public Cyrenex.SPMigrator.Helper.Common.Connection TargetConnection
        {
            get { return targetConnection; }
            // Null values and connections flagged IsNew are ignored and the previous connection
            // stays. Each accepted value builds a new destination explorer, and its loader lambda
            // reads the targetConnection field when it runs rather than when it was created.
            // DisplayName is re-announced because the tab title is built from the site name.
            set
            {
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, resource => ResourceExplorerBase.LoadChildren(resource, targetConnection, true), targetConnection.SiteUrl, EventAggregator, targetConnection, ResourceExplorerType.Target, ExplorerPosition.Destination, ViewModelId);
                    TargetExplorer.PropertyChanged += TargetExplorer_PropertyChanged;
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }


        private ResourceExplorerViewModel _targetExplorer;
        public ResourceExplorerViewModel TargetExplorer
        {
            get
            {
                return _targetExplorer;
            }
            set
            {
                _targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
            }
        }

        FileSystemExplorerViewModel sourceExplorer;
        public FileSystemExplorerViewModel SourceExplorer
        {
            get
            {
                return sourceExplorer;
            }
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
            }
        }

        /// <summary>
        /// The getter also sets TabToolTip as a side effect; with a connection whose SiteName is
        /// "HR" it returns "My Computer - HR", and without a connection it uses Constant.Target in
        /// place of the site name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var targetName = TargetConnection == null ? Constant.Target : TargetConnection.SiteName;
                var displayName = $"My Computer - {targetName}";
                TabToolTip = $"{SKModels.SKConstant.ImportExcelToSharePoint}\r\n{displayName}";
                return displayName;
            }
        }

        bool isMigrtaionInProgress;
        /// <summary>
        /// Both CanImport and CanShowTemplateMenu read this flag, so the setter raises their
        /// notifications to re-enable or disable the bound commands.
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
                NotifyOfPropertyChange(() => CanImport);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        /// <summary>
        /// Filled from the options dialog result in Import and then read by StartMigration,
        /// ScheduleMigration, CancelIfRequested and GenerateReport; ReleaseMigrationResources sets
        /// it back to null.
        /// </summary>
        private SKModels.MessageType.ImportExcelOptionsMessage _importExcelOptionsMessage { get; set; }

        public bool CanImport
        {
            get
            {
                // Needs exactly one source file ending in .xls, .xlsx, .xlsm or .csv; EndsWith is
                // case-sensitive here, so "DATA.XLSX" fails. The destination must have a selection
                // that is not a web, site, workflow list or calendar list, and neither a migration
                // nor a destination load may be running.
                return SourceExplorer != null
                    && SourceExplorer.SelectedResourcesCount == 1
                    && SourceExplorer.SelectedResource != null
                    && (SourceExplorer.SelectedResource.Path.EndsWith(".xls")
                        || SourceExplorer.SelectedResource.Path.EndsWith(".xlsx")
                        || SourceExplorer.SelectedResource.Path.EndsWith(".xlsm") || SourceExplorer.SelectedResource.Path.EndsWith(".csv"))
                    && TargetExplorer != null
                    && TargetExplorer.SelectedResources.Count > 0
                    && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.Web
                    && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.Site
                    && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.WorkflowList
                    && TargetExplorer.SelectedResource.Resource.NodeType != SharePointSiteObject.CalendarList
                    && !IsMigrationInProgress
                    && !TargetExplorer.IsBusy;
            }
        }

        public bool CanShowTemplateMenu
        {
            get
            {
                // Looser than CanImport: only both explorers must exist and nothing may be busy,
                // so the mapping dialog can open before a file or list is picked.
                return SourceExplorer != null
                    && TargetExplorer != null
                    && !IsMigrationInProgress
                    && !TargetExplorer.IsBusy;
            }
        }

        private ListItemExplorerViewModel _targetItemsExplorer;

        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return _targetItemsExplorer; }
            set { _targetItemsExplorer = value; NotifyOfPropertyChange(() => TargetItemsExplorer); NotifyOfPropertyChange(() => CanShowTemplateMenu); }
        }

        /// <summary>
        /// Collapsed while the list-item explorer is shown; StartMigration and its finally block
        /// use it to decide which pane supplies the list URL and which pane gets refreshed.
        /// </summary>
        private Visibility targetExplorerVisibility;

        public Visibility TargetExplorerVisibility
        {
            get { return targetExplorerVisibility; }
            set { targetExplorerVisibility = value; NotifyOfPropertyChange(() => TargetExplorerVisibility); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The destination explorer is not created here but only when a connection is picked in the
        /// dropdown, so until then TargetExplorer is null and CanImport stays false.
        /// </summary>
        public ImportFromExcelViewModel(ILifetimeScope scope, IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager,
            IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator,
            IFileSystemManager fileSystemManager, IResourceExplorerBase resourceExplorerBase, IMigrationHistoryManager migrationHistoryManager)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // Sets the module on both the screen and its MigrationConfig.
            MigrationModule = MigrationConfig.MigrationModule = MigrationModule.Import;
            // Subscribing is what routes CloseDialogMessage, FetchListItemsMessage,
            // SwitchToResourceExplorerMessage and DraggedMessage to the Handle methods below.
            EventAggregator.Subscribe(this);
            this.TargetExplorerVisibility = Visibility.Visible;
            // Single selection on the source side matches CanImport's need for exactly one
            // selected file.
            SourceExplorer = new FileSystemExplorerViewModel(fileSystemManager, eventAggregator,
                ViewModelId, ExplorerPosition.Source, MigrationModule.Import, MigrationConfig) { AllowMultiResourceSelection = false };
            SourceExplorer.PropertyChanged += SourceExplorer_PropertyChanged;

            TargetConnectionExplorer = new Controls.ConnectionDropdown.ConnectionDropdownViewModel(connectionsManager,
                ConnectionLocator.Target, eventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Release the explorers and their event handlers
        /// </summary>
        protected override void ReleaseResources()
        {
            //release any recourses used
            if (SourceExplorer != null)
            {
                // Clears both source lists and unhooks the handler before the explorer is dropped,
                // so the explorer keeps no callback into this screen.
                SourceExplorer.RawResourceList = SourceExplorer.ResourceList = null;
                SourceExplorer.PropertyChanged -= SourceExplorer_PropertyChanged;
            }
            if (TargetExplorer != null)
            {
                // Same treatment for the destination explorer; the dropdown's ConnectionSelected
                // handler is removed too, and only then does the base release run.
                TargetExplorer.RawResources = null;
                TargetExplorer.Resources = null;
                TargetExplorer.PropertyChanged -= TargetExplorer_PropertyChanged;
            }
            if (TargetConnectionExplorer != null)
                TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;

            SourceExplorer = null;
            TargetExplorer = null;
            base.ReleaseResources();
        }

        protected override void ReleaseMigrationResources()
        {
            // Dropping the options keeps a finished session's settings from reaching the next one;
            // a new options message arrives from the dialog on every Import.
            _importExcelOptionsMessage = null;
            base.ReleaseMigrationResources();
        }

        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            // A connection change is ignored while a migration is Processing. The form digest is
            // reset before the switch, and the selected connection is stored through
            // ModelConverter.Clone in both the screen and the config.
            if (MigrationStatus != MigrationStatus.Processing && TargetConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
                // Mappings belong to the previous site, so they are cleared; Import and
                // StartMigration then reload them from the store for the new root site.
                PeopleOrGroupMappings = null;
            }
        }

        private void SourceExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the source explorer re-evaluates both guards, since they read
            // its selection and count.
            NotifyOfPropertyChange(() => CanImport);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        private void TargetExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanImport);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        /// <summary>
        /// Opens the mapping options dialog with a source content factory built without a
        /// connection or URL and a target one for the current connection; TargetExplorer must
        /// already exist, as CanShowTemplateMenu requires.
        /// </summary>
        public async void ShowTemplateMenu()
        {
            if (!IsMigrationInProgress)
            {
                MapOptionsDialogViewModel mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator, SPContentFactory(null, null, MigrationBaseFactory), SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory), MigrationBaseFactory) { MigrationConfig = MigrationConfig };
                await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
        }

        private List<SKPeopleOrGroupInfo> GetSavedPeopleOrGroupMappings()
        {
            var savedMappings = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, string.Format(@"{0}{1}", TargetConnection.RootSiteUrl, TargetConnection.RootSiteUrl.EndsWith("/")?"":"/"));
            var mappings = savedMappings?.UserOrGroupMappings;
            PeopleOrGroupMappings = mappings;
            return mappings;
        }

        public async Task Import()
        {
            // Nothing happens unless the disk-space check returns true.
            var enoughSpace = await CheckAndShowLowDiskSpaceWarningDialog();
            if (enoughSpace)
            {
                IsAlreadyOpnedPopup = true;
                // The package takes the current selections: the destination list node and the path
                // of the one selected file.
                FileSystemMigrationInputPackage inputPackage = new FileSystemMigrationInputPackage
                {
                    TargetConnection = TargetConnection,
                    TargetList = TargetExplorer.SelectedResource.Resource,
                    FilePath = sourceExplorer.SelectedResource.Path,
                };

                // Existing mappings are reused; otherwise the saved ones for this root site are
                // loaded before the dialog opens.
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();
                MigrationConfig.CurrentDestinationWeb = new SKModels.Migration.SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);

                // The last argument is true only for SharePoint Online targets when an Azure
                // connection exists.
                var importOptionsDialog = new ImportOptionsDialogViewModel(MigrationBaseFactory, EventAggregator, ViewModelId, inputPackage, HasAzureConection && TargetConnection.Environment == SharePointEnvironment.SharePointOnline);
                IsBusy = true;
                // The sheet list is loaded before the dialog is shown, with IsBusy covering that
                // load; both flags are cleared once the dialog closes, whatever its result.
                await importOptionsDialog.PopulateSheets();
                var dialogResult = await DialogManager.ShowModalPopup(importOptionsDialog, this);
                IsAlreadyOpnedPopup = IsBusy = false;
                // Any result other than Ok ends the import without storing options; on Ok the
                // dialog's Data becomes the options, and the dialog's scheduling choice picks
                // between saving a job and running now.
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    _importExcelOptionsMessage = (SKModels.MessageType.ImportExcelOptionsMessage)dialogResult.Data;
                    if (importOptionsDialog.IsScheduledMigration)
                        await ScheduleMigration(importOptionsDialog);
                    else
                        await StartMigration();
                }
            }
        }

        #region Start Migration

        private async Task StartMigration()
        {
            try
            {
                // Preparation runs first, before the config is filled and the cancellation source
                // is handed to it through CancellationToken and cts.
                PrepareForMigration();
                ActionType = MigrationConfig.ActionType = ActionType.Copy;
                MigrationConfig.MigrationModule = MigrationModule.Import;
                MigrationConfig.DestinationConnection = TargetConnection;
                MigrationConfig.CurrentSourceWeb = new SKModels.Migration.SKWebInfo(SourceExplorer.ActiveParent, Constant.Excel, "");
                MigrationConfig.CurrentDestinationWeb = new SKModels.Migration.SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                MigrationConfig.IsTurbo = _importExcelOptionsMessage.IsTurboEnabled;
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await Task.Run(() => GetSavedPeopleOrGroupMappings());
                MigrationConfig.InitializeReport(MigrationSessionType.Local);
                // The report is saved as New before any item is processed, which also sets
                // CurrentMigrationSession for the rest of the session.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.New
                });

                await SetRootSiteUrl();
                // The listener runs on a worker thread while the importer below adds items;
                // FinishAddItems marks the end of adding, and awaiting the handle afterwards lets
                // the listener drain everything before the status is read from the config.
                BlockingCollectionHandle = Task.Run(() => StartListening());

                // The list URL comes from the items explorer's current list when that pane is
                // showing and from the selected tree node otherwise, and is appended to the node's
                // SiteUrl.
                var filRef = TargetExplorer.SelectedResource.Resource.SiteUrl + (TargetExplorerVisibility == Visibility.Collapsed ? TargetItemsExplorer.CurrentList.Url : TargetExplorer.SelectedResource.Resource.Url);
                // The importer is resolved from the factory and disposed once the import call
                // returns or throws; the Excel manager comes from Caliburn's IoC container.
                using (ISKExcelToSPImporter skMigrator = MigrationBaseFactory.GetInstance<ISKExcelToSPImporter>())
                {
                    await skMigrator.ImportFromExcelSheetToSp(SourceExplorer.SelectedResource.Path, _importExcelOptionsMessage, TargetExplorer.SelectedResource.Resource, filRef, Caliburn.Micro.IoC.Get<IExcelManager>());
                }
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                // Adding is closed and the listener awaited here as well, so the listener can stop
                // on cancellation.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartMigration: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                // When the cancel came from CancelIfRequested rather than the user,
                // CnvrtStartedToCancel is awaited as well.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Any other failure closes adding the same way, logs the exception and marks the
                // session Failed.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // Whatever the outcome, the report is updated, completion is announced, recent
                // sessions are refreshed and the completion dialog is shown.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.Import });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // Refreshes whichever destination pane is visible, so the imported rows appear in
                // that pane.
                if (TargetExplorerVisibility == Visibility.Collapsed && MigrationModule == MigrationModule.Import)
                    await TargetItemsExplorer.RefreshCollection();
                else
                    TargetExplorer.RefreshCollection();
                ShowMigrationCompletionDialog(ActionType.Copy, false);
            }

        }
        #endregion

        #region ScheduleMigration
        /// <summary>
        /// Schedule migration
        /// </summary>
        private async Task ScheduleMigration(ImportOptionsDialogViewModel importOptionsDialog)
        {
            // Connections using AddInOnly authentication cannot be scheduled: a warning is shown
            // and the method returns before anything is saved or IsBusy is set.
            if (TargetConnection.AuthenticationType == AuthenticationType.AddInOnly)
            {
                var messageDialog = new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg, Constant.Ok, DialogButtons.Ok, dialogIcon: true);
                await DialogManager.ShowModalPopup(messageDialog, this);
                return;
            }
            // Scheduling counts as successful unless the try block throws.
            bool isScheduled = true;
            try
            {
                IsBusy = true;
                MigrationConfig.ActionType = ActionType.Copy;
                MigrationConfig.MigrationModule = MigrationModule.Import;
                MigrationConfig.DestinationConnection = TargetConnection;
                MigrationConfig.CurrentSourceWeb = new SKModels.Migration.SKWebInfo(SourceExplorer.ActiveParent, Constant.Excel, "");
                MigrationConfig.CurrentDestinationWeb = new SKModels.Migration.SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                MigrationConfig.IsTurbo = _importExcelOptionsMessage.IsTurboEnabled;

                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await Task.Run(() => GetSavedPeopleOrGroupMappings());

                await SetRootSiteUrl();

                // MigrationConfig and the target node are stored as JSON snapshots taken now, and
                // the options as their own serialized form, so later changes on this screen do not
                // alter the saved job.
                var schedule = new Services.ScheduledMigration.ScheduledItem
                {
                    Name = importOptionsDialog.ScheduleJobConfiguration.ScheduleName,
                    ScheduledDate = importOptionsDialog.ScheduleJobConfiguration.ScheduledDate,
                    CreatedOn = System.DateTime.Now,
                    MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(MigrationConfig),
                    SharePointObect = SharePointSiteObject.Import,
                    MigrationModule = MigrationModule.Import,
                    MigrationStatus = ScheduledMigrationStatus.Waiting,
                    SelectedSourceItems = SourceExplorer.SelectedResource.Path,
                    CopyOptions = _importExcelOptionsMessage.Serialize<SKModels.MessageType.ImportExcelOptionsMessage>(),
                    AditionalInfo = Newtonsoft.Json.JsonConvert.SerializeObject(TargetExplorer.SelectedResource.Resource),
                    ScheduleInterval = importOptionsDialog.ScheduleJobConfiguration.SelectedInterval,
                    ScheduleConfig = importOptionsDialog.ScheduleJobConfiguration.ScheduleConfig,
                    StartsFrom = importOptionsDialog.ScheduleJobConfiguration.StartFrom,
                    EndsOn = importOptionsDialog.ScheduleJobConfiguration.EndsOn,
                };

                // With no parent job, ParentId is 0 and ParentName is empty.
                if (importOptionsDialog.ScheduleJobConfiguration.ScheduleParent != null)
                {
                    schedule.ParentId = importOptionsDialog.ScheduleJobConfiguration.ScheduleParent.Id;
                    schedule.ParentName = importOptionsDialog.ScheduleJobConfiguration.ScheduleParent.Title;
                }
                else
                {
                    schedule.ParentId = 0;
                    schedule.ParentName = string.Empty;
                }
                await MigrationHistoryManager.SaveScheduledItemAsync(schedule);
            }
            catch (Exception ex)
            {
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // IsBusy is cleared on both paths; the scheduled list is told to update only on
                // success, and an info or error dialog reports the result either way.
                IsBusy = false;
                //if scheduling worked then update the scheduled items view model
                if (isScheduled)
                    EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                var messageDialog = new ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.Ok, dialogIcon: true);
                await DialogManager.ShowModalPopup(messageDialog, this);
            }
        }
        #endregion



        #endregion

        #region Public Methods

        /// <summary>
        /// Only Copy sessions not already stopped by a behaviour rule are checked. A Failed item
        /// cancels when ErrorBehaviour is Stop; any other status is judged by WarningBehaviour and
        /// cancels on CompleteSession. Setting IsCancelledByBehaviour stops later calls from
        /// cancelling again and makes StartMigration's cancel handler call CnvrtStartedToCancel.
        /// </summary>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            if (ActionType == ActionType.Copy && !IsCancelledByBehaviour)
            {
                var shouldCancel = (status == ItemMigrationStatus.Failed) ? _importExcelOptionsMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Stop : _importExcelOptionsMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.CompleteSession;

                if (shouldCancel)
                {
                    CancelSource.Cancel();
                    IsCancellationInProgress = IsCancelledByBehaviour = true;
                }
            }
        }

        /// <summary>
        /// New reports are stamped with the Import module, this screen's ViewModelId as correlation
        /// id and the turbo flag, then saved and kept as CurrentMigrationSession. Any other mode
        /// updates the stored report by its Id, first marking it as ended by low disk space when
        /// IsDataLow is set.
        /// </summary>
        async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            if (e.SaveMode == SaveMode.New)
            {
                e.Report.Module = MigrationModule.Import;
                e.Report.CorrelationId = ViewModelId;
                e.Report.IsTurboMode = _importExcelOptionsMessage.IsTurboEnabled;
                await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                CurrentMigrationSession = e.Report;
            }
            else
            {
                if (IsDataLow)
                    e.Report.Status = MigrationConclusion.MigrationTerminatedDueToLowDiskSpace;
                await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
            }
        }

        public void Handle(CloseDialogMessage message)
        {
            // Only dialogs of this screen are handled; each matched dialog type hides its own
            // overlay.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    // Closing the completion dialog clears the cancel flag and the report, so the
                    // next session starts with neither.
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
        /// Selection and busy changes in the list-item explorer re-evaluate both command guards.
        /// </summary>
        private void TargetItemsExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanImport);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }

        public override async void Handle(DraggedMessage message)
        {
            // A drop starts the import only when CanImport holds, so the same rules apply as for
            // the button.
            if (ViewModelId == message.ViewModelId && CanImport)
            {
                await Import();
            }
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                // Shows the tree again and re-enables the destination connection dropdown that
                // FetchListItems disabled.
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        public void Handle(FetchListItemsMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                // The items explorer uses the tree's connection and the site URL from the message.
                // CanImport keeps reading TargetExplorer's selection while this pane is shown. The
                // tree is hidden and the destination connection locked until
                // SwitchToResourceExplorerMessage arrives.
                TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory), message.List, ExplorerPosition.Destination, ViewModelId);
                TargetItemsExplorer.PropertyChanged += TargetItemsExplorerEventReciever;
                TargetExplorerVisibility = Visibility.Collapsed;
                IsDestConnectionEnabled = false;
            }
        }

        #endregion
    }
}

/*
 * Drives a tab that exports SharePoint lists and libraries, chosen in a source explorer, into a
 * SQL Server or Azure database. Picking a connection in the dropdown sets SourceConnection, which
 * builds a new ResourceExplorerViewModel. LoadTargetExplorer builds the database login view model
 * and starts server discovery in the background. Property changes from both child view models
 * raise CanCopy again, so the copy command is re-evaluated. StartImportToDatabase fills
 * MigrationConfig, creates a history report, starts a listener task and runs the list-to-SQL
 * import; afterwards it drains the listener and saves the report, whether the run succeeds, is
 * cancelled or fails.
 */
using AutoMapper;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Controls.DBServerLogin;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public class ExportToDatabaseViewModel : MigrationBaseScreen,
         IHandle<CloseDialogMessage>
    {
        #region Member Fields
        ResourceExplorerViewModel sourceExplorer;
        Connection sourceConnection;
        bool isMigrationInProgress = false;
        DBServerLoginViewModel dBServerLoginViewModel;
        #endregion

        #region Properties
        public ResourceExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
            }
        }
        public Connection SourceConnection
        {
            get { return sourceConnection; }
            set
            {
                // Null or new connections are ignored, so the previous connection and explorer
                // stay in place. The explorer's child loader reads the sourceConnection field each
                // time it runs, so it uses whatever connection is current when a node is expanded.
                if (value != null && !value.IsNew)
                {
                    sourceConnection = value;
                    SourceExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, (input) => ResourceExplorerBase.LoadChildren(input, sourceConnection, true), SourceConnection.SiteUrl, EventAggregator, SourceConnection, ResourceExplorerType.DocumentMigration, ExplorerPosition.Source, ViewModelId)
                    {
                        AllowMultiResourceSelection = true,
                    };
                    // Selection and busy changes in the explorer refresh CanCopy through this
                    // handler. ReleaseResources detaches it.
                    SourceExplorer.PropertyChanged += SourceExplorer_PropertyChanged;
                    NotifyOfPropertyChange(() => SourceConnection);
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }
        /// <summary>The explorer's list and library nodes, whose items become a table's rows.</summary>
        private static bool IsListOrLibrary(Resource resource) => resource.NodeType == SharePointSiteObject.List || resource.NodeType == SharePointSiteObject.Library;

        /// <summary>
        /// True only when all of these hold: no migration is running, the explorer is idle, at
        /// least one resource is selected, every selected resource is a list or library, and a database
        /// or an Azure connection string is set. A missing login view model gives false.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                      
                    // Any failing check falls through to return false. For example, with a list
                    // and a folder selected, All fails, so the result is false even when a
                    // database is chosen.
                    if (SourceExplorer != null && !IsMigrationInProgress && !SourceExplorer.IsBusy)
                        if (SourceExplorer.SelectedResources?.Count > 0)
                            if(SourceExplorer.SelectedResources.All(s=>IsListOrLibrary(s.Resource)))
                            return (!string.IsNullOrEmpty(DBServerLoginViewModel?.SelectedDataBase) || !string.IsNullOrEmpty(DBServerLoginViewModel?.AzureConnectionString));
                   return false;
            }
        }
        public override string DisplayName
        {
            get
            {
                // With no connection, the label falls back to Constant.Source, and a null site
                // name becomes an empty string. Reading this getter also rewrites TabToolTip as a
                // side effect.
                var siteName = SourceConnection == null ? Constant.Source : SourceConnection.SiteName;

                var displayName = siteName ?? "";
                TabToolTip = SKConstant.SiteContentMigration + "\r\n" + displayName;

                return displayName;
            }
        }
        public override bool IsMigrationInProgress
        {
            get
            {
                return isMigrationInProgress;
            }

            set
            {
                isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
            }
        }
        public DBServerLoginViewModel DBServerLoginViewModel
        {
            get
            {
                return dBServerLoginViewModel;
            }

            set
            {
                dBServerLoginViewModel = value;
                // CanCopy depends on the login view model's SelectedDataBase and
                // AzureConnectionString, so replacing the view model has to re-raise it.
                NotifyOfPropertyChange(() => CanCopy);
                NotifyOfPropertyChange(() => DBServerLoginViewModel);
            }
        }

        #endregion
        public ExportToDatabaseViewModel(ILifetimeScope scope
            , IResourceExplorerBase resourceExplorerBase
            , IConnectionManager connectionsManager
            , ITemporaryConnectionManager temporaryConnectionManager
            , IMigrationHistoryManager historyManager
            , IMetroDialogManager dialogManager
            , IEventAggregator eventAggregator)
            : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, historyManager, eventAggregator, resourceExplorerBase)
        {
            // Subscribing is what lets Handle receive CloseDialogMessage. Messages meant for other
            // tabs are filtered out there by ViewModelId.
            EventAggregator.Subscribe(this);
            // This chained assignment sets the config's module and this screen's module to the
            // same value.
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.SourceToTargetDatabase;
            SourceConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.ConnectionFolder, EventAggregator, ViewModelId, null);
            ConnectionBtnTxt = "Connect to Database";
            SourceConnectionExplorer.ConnectionSelected += SourceConnectionSelected;
        }
        protected override void ReleaseResources()
        {
            if (SourceExplorer != null)
            {
                // The loaded resource collections are cleared and the handler is detached before
                // the explorer reference is dropped, so the explorer's events no longer reach this
                // screen.
                SourceExplorer.RawResources = null;
                SourceExplorer.Resources = null;
                SourceExplorer.PropertyChanged -= SourceExplorer_PropertyChanged;
            }
            SourceExplorer = null;
            if (SourceConnectionExplorer != null)
                SourceConnectionExplorer.ConnectionSelected -= SourceConnectionSelected;
            base.ReleaseResources();
        }
        protected override void ReleaseMigrationResources()
        {
            PeopleOrGroupMappings = null;
            PermisssionLevelMappings = null;
            base.ReleaseMigrationResources();
        }
        void SourceExplorer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopy);
        }
        void SourceConnectionSelected(object sender, EventArgs e)
        {
            // Connections selected while a migration is in progress are ignored. The screen and
            // the config both use a clone, not the dropdown's own object.
            if (MigrationStatus != MigrationStatus.InProgress && SourceConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                SourceConnection = ModelConverter.Clone(SourceConnectionExplorer.Connection);
                MigrationConfig.SourceConnection = SourceConnection;
            }
        }
        public async void StartImportToDatabase()
        {
            // When the low-disk-space check returns false, nothing else in this method runs.
            if(await CheckAndShowLowDiskSpaceWarningDialog()) { 
                try
                {
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType.Migrate;
                    MigrationConfig.SourceConnection = SourceConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;
                    // The config gets both the token and its source, so the import can observe
                    // cancellation. CancelSource is disposed in the finally block.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.InitializeReport(MigrationSessionType.SearchAndReplaceInFiles);
                    // The report is created before the run starts, so it gets an Id, which the
                    // Save call in the finally block uses to update it.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Create, ControlType = SharePointSiteObject.Sql });
                    await SetRootSiteUrl();
                    // Every exit path below calls FinishAddItems before it awaits this listener
                    // task.
                    BlockingCollectionHandle = Task.Run(StartListening);

                    using (var skSQLMigrator = MigrationBaseFactory.GetInstance<ISKListToSQLImport>())
                    {
                        // Only lists and libraries are exported. A selected database uses
                        // TableConnectionString; otherwise the Azure connection string is used.
                        await skSQLMigrator.StartImportFromListsToSQL((SourceExplorer.SelectedResources.Where(s => IsListOrLibrary(s.Resource)).Select(S => S.Resource)).ToList(), !string.IsNullOrEmpty(DBServerLoginViewModel.SelectedDataBase) ? DBServerLoginViewModel.TableConnectionString : DBServerLoginViewModel.AzureConnectionString);
                    }
                    // No more items will be added after the import returns; the listener is then
                    // awaited before the status is read from the config.
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
                catch (OperationCanceledException)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // On cancellation, both the report and the screen are marked Cancelled.
                    // CnvrtStartedToCancel also runs when the cancellation came through
                    // IsCancelledByBehaviour.
                    MigrationConfig.Logger.LogError("StartImportToDatabase: Migration Operation was Cancelled by User");
                    MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                    MigrationStatus = MigrationStatus.Cancelled;
                    if (IsCancelledByBehaviour)
                        await CnvrtStartedToCancel();
                }
                catch (Exception ex)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // Any other exception is logged and marks the run Failed; it is not rethrown.
                    MigrationConfig.Logger.LogException(ex, "");
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // These steps run after success, cancellation and failure alike: the report is
                    // saved, listeners are notified, recent sessions are asked to update, the
                    // completion dialog is shown and the database list is refreshed.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Save });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType, false);
                    await DBServerLoginViewModel.RefreshCollection();
                    CancelSource.Dispose();
                }
            }

        }

        async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                // Create stamps the report with MigrationModule.SiteContentMigration and this
                // tab's id as its correlation id. It then copies the stored Id back into the
                // config's report and makes this report the current session.
                if (e.SaveMode == SaveMode.Create)
                {
                    e.Report.Module = MigrationModule.SiteContentMigration;
                    e.Report.CorrelationId = ViewModelId;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    MigrationConfig.Report.Id = e.Report.Id;
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // On a save, low disk space overrides whatever status the run set.
                    if (IsDataLow) e.Report.Status = MigrationConclusion.Failed_InsufficientDiskSpace;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                // Errors from the history manager are logged and swallowed, so a failed report
                // save does not interrupt the migration flow.
                MigrationConfig.Logger.LogException(ex, "");
            }
        }
        public void  LoadTargetExplorer()
        {
            // Each call replaces the login view model; the setter raises CanCopy. The handler
            // attached to an earlier instance is not removed here.
            DBServerLoginViewModel = new DBServerLoginViewModel(MigrationConfig);
            DBServerLoginViewModel.PropertyChanged += DBServerLoginViewModelPropertyChanged;
            // Server discovery runs on the thread pool and is not awaited, so this method returns
            // immediately.
            Task.Run(()=> DBServerLoginViewModel.GetSQLServers());
            
        }
        void DBServerLoginViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            NotifyOfPropertyChange(() => CanCopy);
        }

        public void Handle(CloseDialogMessage message)
        {
            // Only messages tagged with this tab's ViewModelId are acted on.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    // The add-connection dialog is unsubscribed from its aggregator, and this
                    // screen drops its references to it before hiding it.
                    AddConnectionDialogViewModel.EventAggregator.Unsubscribe(AddConnectionDialogViewModel);
                    AddConnectionDialogViewModel.EventAggregator = null;
                    AddConnectionDialogViewModel = null;
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    // Closing the completion dialog clears the cancellation flag and the config's
                    // report.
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
    }
}

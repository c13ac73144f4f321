/*
 * Runs the governance home screen: the user picks a connection in a dropdown, and StartManage
 * checks that connection step by step before choosing between a data collection job dialog and the
 * governance dashboard. Selecting a connection triggers a version and subsite check. StartManage
 * then checks app-only token expiry, disk space, the same version rules, license and package
 * state, consent and cookies, and the user's admin role. Scheduled jobs are loaded from a local
 * SQLite store or a cloud table store, and every site collection is sorted into "has job" or "has
 * no job" lists that are handed to the job dialog. Event aggregator handlers keep the license
 * dialog and the selected connection up to date, and IsBusy drives the busy indicator throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SharePoint.Client;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SKGovernance.Services.TableStorage;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Governance.Teams;
using Cyrenex.SPMigrator.SKModels.Graph;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.TeamsConsentDialog;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Licensing.ActivateLicenseDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// Handles license, dialog-closing and auto-connect messages from the event aggregator, and
    /// overrides the base handlers for add-connection and close-dialog messages, acting only on
    /// those whose ViewModelId matches this instance where the message carries one.
    /// </summary>
    public class GovernanceHomeViewModel : BaseHomeViewModel,
        IHandle<ShowLicenseDialogMessage>,
        IHandle<LicenseExpiredMessage>,
        IHandle<CloseDialogMessage>,
        IHandle<AutoConnectMessage>,
        IHandle<AutoConnectMicrosoftConnectionMessage>
    {
        /// <summary>
        /// Set while the validation warning is awaited, so a second validation during that time
        /// only clears the search text instead of stacking another popup.
        /// </summary>
        private bool _isPopupOpened;
        
        private ILicensingService LicensingService { get; set; }
        /// <summary>
        /// Built by the license message handlers and shown by StartManage when the license is
        /// expired; null means no license dialog is pending.
        /// </summary>
        private ActivateLicenseDialogViewModel LicenseDialog { get; set; }
        /// <summary>
        /// Set once StartManage has shown the license dialog, so later runs skip it and move on to
        /// the package check.
        /// </summary>
        public bool IsLicensePopupShowed { get; set; }
        IAuditManager _governanceDBManager;
        /// <summary>
        /// The working connection; it is set on dropdown selection, in StartManage and by the
        /// auto-connect handlers, and the job logic reads SiteUrl, IsCentralAdmin and the first
        /// MicrosoftConnections entry from it.
        /// </summary>
        public Connection Connection { get; set; }
        

        private bool isBusy;

        /// <summary>
        /// Raises a change notification on every set so the bound busy indicator follows the flag.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        private ConnectionDropdownViewModel connectionDropdownViewModel;

        public ConnectionDropdownViewModel ConnectionDropdownViewModel
        {
            get => connectionDropdownViewModel;
            set
            {
                connectionDropdownViewModel = value;
                NotifyOfPropertyChange(() => ConnectionDropdownViewModel);
            }
        }

        /// <summary>
        /// FetchSiteCollections replaces this list with every site collection, then
        /// FindResouceHaveJobs moves each one with a matching scheduled job into _resourcesHasJobs;
        /// StartManage passes both lists to the job dialog.
        /// </summary>
        List<Resource> _resourcesHasNoJobs = new List<Resource>();
        List<Resource> _resourcesHasJobs = new List<Resource>();
        /// <summary>
        /// Loaded from the local or cloud store before matching; jobs are matched to resources by
        /// SiteColId, and tenant-wide jobs use the tenant id as SiteColId.
        /// </summary>
        List<DataCollectionJob> _scheduledJobs;
        /// <summary>
        /// Team counterparts of the resource lists: FetchTeams fills _teamHasNoJobs and
        /// FindTeamsHaveJobs moves teams with a matching TeamId in _teamJobs into _teamHasJobs.
        /// </summary>
        List<TeamJob> _teamJobs;
        List<MSGroup> _teamHasNoJobs = new List<MSGroup>();
        List<MSGroup> _teamHasJobs = new List<MSGroup>();
        AddGovernanceConnectionViewModel addGovernanceConnectionViewModel;
        public AddGovernanceConnectionViewModel AddGovernanceConnectionViewModel
        {
            get => addGovernanceConnectionViewModel;
            set
            {
                addGovernanceConnectionViewModel = value;
                NotifyOfPropertyChange(() => AddGovernanceConnectionViewModel);
            }
        }
        /// <summary>
        /// Passes true to the base constructor, builds the connection dropdown with a placeholder
        /// text, and creates the add-connection child view model with the same ViewModelId so their
        /// messages can be told apart from other screens.
        /// </summary>
        public GovernanceHomeViewModel(ILifetimeScope scope,
            IEventAggregator eventAggregator,
            IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager,
            IMetroDialogManager dialogManager) :
            base(scope, eventAggregator, connectionsManager, temporaryConnectionManager, dialogManager, true)
        {
            _governanceDBManager = GovernanceConfig.Scope.Resolve<IAuditManager>();
            ConnectionDropdownViewModel = new ConnectionDropdownViewModel(connectionsManager,
                eventAggregator,
                ViewModelId,
                "Select connection");
            // Every dropdown selection runs ConnectionSelected, which copies the choice into
            // Connection and validates it.
            ConnectionDropdownViewModel.ConnectionSelected += ConnectionSelected;
            LicensingService = this.GetInstance<ILicensingService>();
            // The licensing service reads the shared base configuration, so it must be set before
            // any license dialog uses the service.
            LicensingService.MigrationConfig = MigratorClientContext.Current.CyrenexBaseConfig;
            AddGovernanceConnectionViewModel = new AddGovernanceConnectionViewModel(eventAggregator,
                dialogManager,
                connectionsManager,
                GovernanceBaseFactory,
                ViewModelId);
        }

        /// <summary>
        /// Runs on each activation and opens the governance settings popup only when the settings
        /// flag is on. Because the method is async void, exceptions are caught and logged here and
        /// IsBusy is cleared on both paths.
        /// </summary>
        public async void InitializeSettings()
        {
            if (SKConstant.ShowGovernanceSettingsPopup)
            {
                try
                {
                    IsBusy = true;
                    // Keeps the busy flag on for 2000 ms before the popup opens.
                    await Task.Delay(2000);
                    await DialogManager.ShowModalPopup(new SettingsDialogViewModel(EventAggregator, GovernanceBaseFactory, GovernanceConfig), this);
                    IsBusy = false;
                }
                catch (Exception exception)
                {
                    IsBusy = false;
                    GovernanceConfig.Logger.LogException(exception, "");
                }
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            InitializeSettings();
        }

        /// <summary>
        /// Copies the dropdown selection into Connection, then checks SharePoint connections
        /// against the version and subsite rules. A null selection does not return early, because
        /// the null-conditional yields false. The bool result is discarded; the warning and the
        /// search-text reset happen inside the check.
        /// </summary>
        private async void ConnectionSelected(object sender, EventArgs e)
        {
            Connection = ConnectionDropdownViewModel.Connection;
            if (connectionDropdownViewModel.Connection?.IsMicrosoftConnection??false) return;
            try
            {
                IsBusy = true;
                await IsValidConnectionVersion();
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex, "");
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Rejects two cases: SPVersion Unknown gets the on-premises message, and a SiteUrl that
        /// SKHelper.IsSameUrl does not match to RootSiteUrl gets the subsite message. For example,
        /// a root of /sites/a with a site of /sites/a/sub fails the second rule when IsSameUrl
        /// treats them as different. On rejection it warns once, clears the dropdown search text
        /// and returns false.
        /// </summary>
        private async Task<bool> IsValidConnectionVersion()
        {
            bool isValidated = true;
            string error = string.Empty;
            if (connectionDropdownViewModel.Connection?.SPVersion == SharePointVersion.Unknown)
            {
                isValidated = false;
                error = "Cyrenex Governance not supported on SharePoint On-Premise. \nPlease upgrade to SharePoint Online version in order to use our new SharePoint Governance module.";
            }
            else if (!SKHelper.IsSameUrl(connectionDropdownViewModel.Connection?.RootSiteUrl,connectionDropdownViewModel.Connection?.SiteUrl) )
            {
                isValidated = false;
                error = "Subsite connections are not allowed. Please connect either tenant or site collection to perform governance analysis.";
            }
            if(!isValidated)
            {
                // Skips the popup while one is already awaited, but the search text below is still
                // cleared.
                if (!_isPopupOpened)
                {
                    _isPopupOpened = true;
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, error, Constant.Ok, DialogButtons.Ok, 80,true), this);
                    _isPopupOpened = false;
                }
                ConnectionDropdownViewModel.SearchText = string.Empty;
            }
            return isValidated;
        }

        /// <summary>
        /// Returns true when DriveManager reports enough space, or when the user presses PROCEED;
        /// Cancel returns false. Any exception also returns true, so a failing space check does not
        /// block the caller. The drive label shows "C:" for an empty storage path, otherwise
        /// Path.GetPathRoot of it, for example "D:\" for "D:\data".
        /// </summary>
        public async Task<bool> CheckAndShowLowDiskSpaceWarningDialog()
        {
            try
            {
                using (DriveManager driveManager = new DriveManager())
                {
                    if (driveManager.HasCDriveHasLessSpace(SKConstant.GovernanceStoragePath))
                    {
                        var dialogResult = await DialogManager.ShowModalPopup(
                            new WarningActionDialogViewModel("Low Disk Space",
                                $"You are running out of disk on Local Disk ({(string.IsNullOrEmpty(SKConstant.GovernanceStoragePath) ? "C:" : Path.GetPathRoot(SKConstant.GovernanceStoragePath))}).\nMinimum 5 GB of free space is required to perform the migrations.\n\nWe recommend minimum 50 GB of free space in {(string.IsNullOrEmpty(SKConstant.GovernanceStoragePath) ? "C:" : Path.GetPathRoot(SKConstant.GovernanceStoragePath))} drive to avoid memory issues during migrations. Are you sure you want to proceed with the migration?",
                                "PROCEED", DialogButtons.OkCancel),
                            this);
                        return dialogResult.Result == MetroDialogResult.Ok;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
                return true;
            }
        }
        
        /// <summary>
        /// Removes the temporary connection stored under this SiteUrl, so the user must sign in
        /// again, then shows the expiry message; callers return right after.
        /// </summary>
        private async Task ShowCookiesExpiredPopup(Connection connection)
        {
            var temporaryConnectionManager = IoC.Get<ITemporaryConnectionManager>();
            temporaryConnectionManager.DeleteConnection(connection.SiteUrl);
            await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null,
                    $"Cookies are expired. Please authenticate again."),
                this);
        }
        
        /// <summary>
        /// Microsoft connection overload: deletes the stored Microsoft connection instead of a
        /// temporary SharePoint one.
        /// </summary>
        private async Task ShowCookiesExpiredPopup(MicrosoftConnection connection)
        {
            var microsoftConnectionManager = IoC.Get<IMicrosoftConnectionManager>();
            microsoftConnectionManager.DeleteMicrosoftConnection(connection);
            await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null,
                    $"Cookies are expired. Please authenticate again."),
                this);
        }
        
        /// <summary>
        /// Entry point for the manage action, async void with its own error handling. Order:
        /// app-only token expiry, low disk space, connection validation, license and package
        /// checks, cookies and consent, admin role and tenant lookup, site admin check, then the
        /// job decision. A true job decision opens the job dialog; a false one publishes
        /// StartGovernanceMessage.
        /// </summary>
        public async void StartManage()
        {
            if (ConnectionDropdownViewModel.Connection == null) return;
            // Only app-only connections are checked for expiry here; Microsoft connections are
            // checked through their first MicrosoftConnections entry.
            if (ConnectionDropdownViewModel.Connection.AuthenticationType == AuthenticationType.AppOnly)
            {
                try
                {
                    ConnectionHelper connectionHelper = new ConnectionHelper();
                    if (ConnectionDropdownViewModel.Connection.IsMicrosoftConnection)
                    {
                        if (await connectionHelper.IsExpired(ConnectionDropdownViewModel.Connection.MicrosoftConnections[0],MigrationConfig))
                        {
                            await ShowCookiesExpiredPopup(ConnectionDropdownViewModel.Connection.MicrosoftConnections[0]);
                                return;
                        }
                    }
                    else
                    {
                        if (await connectionHelper.IsExpired(ConnectionDropdownViewModel.Connection,MigrationConfig))
                        {
                            await ShowCookiesExpiredPopup(ConnectionDropdownViewModel.Connection);
                            return;
                        }
                    }
                }
                catch (Exception cookieException)
                {
                    // A failure during the expiry check, for either connection kind, is handled
                    // with the Connection overload, which removes the temporary connection under
                    // SiteUrl.
                    await ShowCookiesExpiredPopup(ConnectionDropdownViewModel.Connection);
                    return;
                }
            }
            // A false result, from Cancel in the disk warning, ends the method before IsBusy is
            // set.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    // Runs the version and subsite rules again; Microsoft connections, which skip
                    // them on selection, are checked here too.
                    if (!await IsValidConnectionVersion()) return;
                    IsBusy = true;
                    // Fresh lists for each run, so resources from an earlier run never leak into
                    // this job dialog.
                    _resourcesHasJobs = new List<Resource>();
                    _resourcesHasNoJobs = new List<Resource>();
                    // Three branches: an expired license not yet shown opens LicenseDialog, built
                    // earlier by a license message handler; a license without any Governance
                    // package opens an error dialog; otherwise the job check runs. After the
                    // license dialog has been shown once, an expired license falls through to the
                    // package check.
                    if (MigratorClientContext.Current.IsLicenseExpired && !IsLicensePopupShowed)
                    {
                        var result = await DialogManager.ShowModalPopup(LicenseDialog, this);
                        IsLicensePopupShowed = true;
                    }
                    else if (MigratorClientContext.Current.LicenseInfo != null && !SKConstant.Packages
                                 .Any(s => s.Module == MigrationModule.Governance &&
                                           MigratorClientContext.Current.LicenseInfo.Packages.Contains(s.Id)))
                    {
                        var result = await DialogManager.ShowModalPopup(
                            new InformationDialogViewModel(Constant.Error),
                            this);
                    }
                    else
                    {
                        GovernanceConfig.Logger.LogInfoMessage($"[StartManage] Job checking started");

                        if (ConnectionDropdownViewModel.Connection != null)
                        {
                            this.Connection = ConnectionDropdownViewModel.Connection;
                            // Marks the connection for access-token auth before cookies are
                            // fetched; the auto-connect handler reads this flag.
                            Connection.IsAccessTokenAuth = true;
                            // App-only connections use tokens already checked above, so only other
                            // authentication types go through consent and cookie fetching.
                            if(Connection.AuthenticationType!= AuthenticationType.AppOnly)
                            await FetchConnectionCookies();
                            bool canShowJobCreationPopup = false;
                            // The login name keys the user preference lookup: the credentials'
                            // user name, else the first Microsoft connection's DisplayableId, else
                            // an empty string.
                            var loginName = ConnectionDropdownViewModel.Connection.Credentials!=null? ConnectionDropdownViewModel.Connection.Credentials.UserName :
                                              ConnectionDropdownViewModel.Connection.MicrosoftConnections!=null && ConnectionDropdownViewModel.Connection.MicrosoftConnections.Count>0? ConnectionDropdownViewModel.Connection.MicrosoftConnections[0].DisplayableId : string.Empty;
                            MicrosoftConnection msConnection=null;
                            // For Microsoft connections the user counts as central admin when
                            // Graph reports SharePoint administrator or global administrator; the
                            // second call runs only when the first returns false.
                            if (Connection.IsMicrosoftConnection)
                            {
                                msConnection = await Connection.GetGraphAuthContext();
                                using (GraphClient.GraphClient graphClient = new GraphClient.GraphClient(msConnection,GovernanceConfig))
                                {
                                    Connection.IsCentralAdmin = await graphClient.IsSharePointAdministrator() || await graphClient.IsGlobalAdministrator();
                                }
                            }
                            using (ISPDataProvider spDataProvider = GovernanceBaseFactory.GetInstance<ISPDataProvider>())
                            {
                                // Reuses the Graph context from the admin check when there is one,
                                // so it is fetched only once.
                                msConnection = msConnection??await Connection.GetGraphAuthContext();
                                MicrosoftUser user = await spDataProvider.GetCurrentUser(msConnection);
                                // A central admin connection is shown under the tenant name, and
                                // the tenant id stored on the first Microsoft connection is later
                                // used to match tenant-wide jobs and is sent in
                                // StartGovernanceMessage; this needs at least one
                                // MicrosoftConnections entry.
                                if (Connection.IsCentralAdmin)
                                {
                                    Connection.SiteName =user.TenantName;
                                }
                                Connection.MicrosoftConnections[0].TenantId =user.TenantId;
                                // SharePoint connections need site collection admin rights;
                                // returning here still clears IsBusy in the finally block.
                                if (!Connection.IsMicrosoftConnection)
                                {
                                    var isSiteAdmin =await spDataProvider.IsCurrentUserSiteAdmin(Connection,Connection.SiteUrl);
                                    if (!isSiteAdmin)
                                    {
                                        await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning,"Site collection administrator privileges are required to perform governance analysis.",Constant.Ok,DialogButtons.Ok,80,true), this);
                                        return;
                                      }
                                }
                            }
                            // Starting from false forces the user preference lookup. True means
                            // some site collection has no job, so the job creation dialog opens;
                            // false leads straight to the governance dashboard.
                            canShowJobCreationPopup = await CanShowJobPopupAsync(canShowJobCreationPopup,loginName); 
                            if (canShowJobCreationPopup)
                            {
                                IsBusy = true;
                                var jobDialogViewModel = new DataCollectionJobDialogViewModel(GovernanceBaseFactory,EventAggregator,DialogManager,ViewModelId);
                                // The job dialog works on the same list instances filled by the
                                // job check, so resources it sees are exactly the current
                                // partition.
                                jobDialogViewModel.DataCollectionJobViewModel.Connection = ConnectionDropdownViewModel.Connection;
                                jobDialogViewModel.DataCollectionJobViewModel.ResourcesHasNoJobs = _resourcesHasNoJobs;
                                jobDialogViewModel.DataCollectionJobViewModel.ResourceHasJobs= _resourcesHasJobs;
                                await jobDialogViewModel.DataCollectionJobViewModel.Initialize();
                                var dialogResult = await DialogManager.ShowModalPopup(jobDialogViewModel, this);
                                if (dialogResult.Result == MetroDialogResult.Ok)
                                {
                                    // The dialog returns its data as key/value pairs of site URLs,
                                    // which are passed on to the success dialog.
                                    var currentUserUnAuthorizedSiteUrls = dialogResult.Data as List<KeyValuePair<string, string>>;
                                    var dialog = new InformationDialogViewModel(EventAggregator,Constant.Info, $"Data Collection Job created successfully. Reports will be available after the completion of the Job. You can manage your Job(s) at", Visibility.Visible,
                                        "Governance Settings", jobDialogViewModel.DataCollectionJobViewModel.SuccessJobsCount,currentUserUnAuthorizedSiteUrls){Module = MigrationModule.Governance};
                                    // The success dialog is opened without awaiting it, then the
                                    // method waits 5000 ms before publishing the job list update.
                                    DialogManager.ShowModalPopup(dialog, this);
                                    await Task.Delay(5000);
                                }
                                // Published after the dialog whatever its result, so scheduled job
                                // views reload.
                                EventAggregator.PublishOnUIThread(new UpdateGovernanceScheduledJobsMessage());
                                IsBusy = false;
                            }
                            else
                            {
                                // No job creation is needed, so the dashboard is started with the
                                // connection and the tenant id found above.
                                await EventAggregator.PublishOnUIThreadAsync(new StartGovernanceMessage()
                                {
                                    Connection = ConnectionDropdownViewModel.Connection,
                                    TenantId = Connection.MicrosoftConnections[0].TenantId
                                });
                            }
                        }
                        GovernanceConfig.Logger.LogInfoMessage($"[StartManage] Job checking completed");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the chain is shown with its message and logged; the finally
                    // block clears IsBusy on every path through this try.
                    await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex,
                            "An error occurred during the operation: " + ex.Message),
                        this);
                    GovernanceConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        
        /// <summary>
        /// Cloud table storage variant of the job decision. The preference is read only when the
        /// incoming flag is false; the connection type is MSGraph for an empty SiteUrl and
        /// SharePointClient otherwise. A missing preference, or one with CanShowJobPopup true, sets
        /// the flag to "no job exists". A preference with CanShowJobPopup false returns the
        /// incoming flag unchanged, so a false input stays false.
        /// </summary>
        private async Task<bool> CanShowJobPopupForCloudAsync(bool canShowJobCreationPopup, string loginName)
        {
            using (ITableStorageContract cloudStorage = GovernanceBaseFactory.GetInstance<ITableStorageContract>())
            {
                cloudStorage.CyrenexBaseConfig = GovernanceConfig;
                Cyrenex.SKGovernance.Services.Models.AzureDataModels.UserPreferenceModel userPreference = null;
                if (!canShowJobCreationPopup)
                    userPreference = await Task.Run(() =>
                        cloudStorage.GetUserPreference(
                            string.IsNullOrEmpty(Connection.SiteUrl)
                                ? ConnectionType.MSGraph
                                : ConnectionType.SharePointClient, Connection.SiteUrl, loginName));
                if (userPreference?.CanShowJobPopup ?? true)
                {
                    canShowJobCreationPopup = !await IsSiteCollectionJobExistInCloud(userPreference);
                }
            }
            return canShowJobCreationPopup;
        }
        
        /// <summary>
        /// SQLite variant used by StartManage, with the same rules as the cloud variant. For
        /// example, a stored preference with CanShowJobPopup false returns false, and the user goes
        /// to the dashboard without the job check.
        /// </summary>
        private async Task<bool> CanShowJobPopupAsync(bool canShowJobCreationPopup, string loginName)
        {
            using (ISqliteManager sqliteManager = GovernanceBaseFactory.GetInstance<ISqliteManager>())
            {
                sqliteManager.CyrenexBaseConfig = GovernanceConfig;
                Cyrenex.SKGovernance.Services.Models.UserPreference userPreference = null;
                if (!canShowJobCreationPopup)
                    userPreference = await sqliteManager.GetUserPreference(
                            string.IsNullOrEmpty(this.ConnectionDropdownViewModel.Connection.SiteUrl)
                                ? ConnectionType.MSGraph
                                : ConnectionType.SharePointClient, Connection.SiteUrl, loginName);
                if (userPreference?.CanShowJobPopup ?? true)
                {
                    canShowJobCreationPopup = !await IsSiteCollectionJobExist(userPreference);
                    GovernanceConfig.Logger.LogInfoMessage($"[CanShowJobPopupAsync]: Checking jobs started and number of SC jobs count {_resourcesHasNoJobs?.Count}");
                }
            }
            return canShowJobCreationPopup;
        }

        /// <summary>
        /// Loads cloud jobs, maps them to DataCollectionJob and decides whether a job already
        /// covers the connection. Empty SiteUrl (M365): fetches all site collections; central admin
        /// uses the tenant rule, others are partitioned, and a job exists when the tenant rule
        /// holds or no site is left without a job. Otherwise: central admin uses the tenant rule; a
        /// single site exists when any scheduled job has its ID, and is added to the no-jobs list
        /// otherwise. Failures are logged and return false.
        /// </summary>
        private async Task<bool> IsSiteCollectionJobExistInCloud(Cyrenex.SKGovernance.Services.Models.AzureDataModels.UserPreferenceModel userPreference)
        {
            bool isJobExist = false;
            try
            {
                //Fetch Job from Db
                using (ITableStorageContract cloudStorage = GovernanceBaseFactory.GetInstance<ITableStorageContract>())
                {
                    cloudStorage.CyrenexBaseConfig = GovernanceConfig;
                    // Task.Run moves the storage call off the caller's thread before the rows are
                    // mapped.
                    _scheduledJobs = (await Task.Run(() => cloudStorage.GetDataCollectionJobsAsync())).MapCollectionTo<Cyrenex.SKGovernance.Services.Models.AzureDataModels.DataCollection ,DataCollectionJob>().ToList();
                    if (string.IsNullOrEmpty(Connection.SiteUrl))
                    {
                        //Checking M365 connection
                        await FetchSiteCollections();
                        if (Connection.IsCentralAdmin)
                        {
                            isJobExist = IsCentralAdminJobExist(userPreference, isJobExist);
                        }
                        else
                        {
                            FindResouceHaveJobs();
                        }
                        isJobExist = isJobExist || _resourcesHasNoJobs.Count == 0;
                    }
                    else
                    {
                        if (Connection.IsCentralAdmin)
                        {
                            isJobExist = IsCentralAdminJobExist(userPreference, isJobExist);
                        }
                        else
                        {
                            using (ISPDataProvider spDataProvider = GovernanceBaseFactory.GetInstance<ISPDataProvider>())
                            {
                                Resource res =await spDataProvider.GetSite(Connection, UpdateOption.Update);
                                if (_scheduledJobs.FirstOrDefault(job =>
                                        job.SiteColId == res.ID) != null)
                                {
                                    isJobExist = true;
                                }
                                else
                                {
                                    _resourcesHasNoJobs.Add(res);
                                }
                            }
                            
                        }
                        
                    }
                }

            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex, "");
            }
            return isJobExist;
        }

        /// <summary>
        /// SQLite counterpart of the job check. M365: fetches all site collections, applies the
        /// tenant rule for central admins, always partitions, and reports a job when the tenant
        /// rule holds or nothing is left without a job; for example 10 sites with 3 lacking jobs
        /// gives false unless a tenant job exists. A central admin SharePoint connection partitions
        /// too, but only the tenant rule decides. Exceptions are logged and return the value
        /// reached so far.
        /// </summary>
        private async Task<bool> IsSiteCollectionJobExist(Cyrenex.SKGovernance.Services.Models.UserPreference userPreference)
        {
            bool isJobExist = false;
            try
            {
                GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist] Started");
                using (ISqliteManager sqliteManager = GovernanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    _scheduledJobs = await sqliteManager.GetDataCollectionJobsAsync();
                    if (string.IsNullOrEmpty(Connection.SiteUrl))
                    {
                        GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist] M365 connection job started");
                        //Checking M365 connection
                        await FetchSiteCollections();
                        if (Connection.IsCentralAdmin)
                        {
                            isJobExist = IsCentralAdminJobExist(userPreference, isJobExist);
                        }
                        FindResouceHaveJobs();
                        isJobExist = isJobExist || _resourcesHasNoJobs.Count == 0;
                    }
                    else
                    {
                        if (Connection.IsCentralAdmin)
                        {
                            GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist] SP CentralAdmin connection checking started");
                            await FetchSiteCollections(); //Fetch global sites
                            isJobExist = IsCentralAdminJobExist(userPreference, isJobExist);
                            FindResouceHaveJobs();
                        }
                        else
                        {
                            GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist]: Single site collection job started");
                            using (ISPDataProvider spDataProvider = GovernanceBaseFactory.GetInstance<ISPDataProvider>())
                            {
                                Resource res = await spDataProvider.GetSite(Connection, UpdateOption.Update);
                                // First asks the store for an active record for this site
                                // collection ID.
                                isJobExist = await sqliteManager.GetActiveSCBySiteColIdAsync(res.ID) != null;
                                if (isJobExist)
                                {
                                    GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist] Checking old job is deleted started");
                                    //check Site Collection job is exist or not
                                    var oldJob = _scheduledJobs.FirstOrDefault(job => job.SiteColId == res.ID);
                                    // An active record is overruled by the matching scheduled
                                    // job's soft-delete flag: a soft-deleted match makes the job
                                    // count as absent.
                                    if (oldJob != null) isJobExist = !oldJob.IsSoftDelete;
                                }
                                // A scheduled job for this site that is not soft-deleted also
                                // counts as existing, even when no active record was found.
                                if (!isJobExist && (_scheduledJobs.FirstOrDefault(job => job.SiteColId == res.ID && !job.IsSoftDelete) != null))
                                {
                                    isJobExist = true;

                                }
                                else
                                {
                                    _resourcesHasNoJobs.Add(res);
                                    
                                }
                            }
                        }

                    }
                }
               
                GovernanceConfig.Logger.LogInfoMessage($"[IsSiteCollectionJobExist]: Completed");
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex, "");
            }
            return isJobExist;
        }

        /// <summary>
        /// Tenant rule for cloud data: a tenant-wide job whose SiteColId equals the current tenant
        /// id means a job exists; otherwise a stored preference decides by comparing its TenantId;
        /// with neither, the incoming value is returned unchanged.
        /// </summary>
        private bool IsCentralAdminJobExist(Cyrenex.SKGovernance.Services.Models.AzureDataModels.UserPreferenceModel userPreference, bool isJobExist)
        {
            if (_scheduledJobs.FirstOrDefault(job => job.IsEntireTenantSync && job.SiteColId == Connection.MicrosoftConnections[0].TenantId) != null)
            {
                isJobExist = true;
            }
            else if (userPreference != null)
            {
                isJobExist = userPreference.TenantId.Equals(Connection.MicrosoftConnections[0].TenantId);
            }

            return isJobExist;
        }
        /// <summary>
        /// SQLite tenant rule: also accepts central admin jobs besides tenant-wide ones, and
        /// ignores soft-deleted jobs.
        /// </summary>
        private bool IsCentralAdminJobExist(Cyrenex.SKGovernance.Services.Models.UserPreference userPreference, bool isJobExist)
        {
            if (_scheduledJobs.FirstOrDefault(job => (job.IsEntireTenantSync || job.IsCentralAdmin) && !job.IsSoftDelete && job.SiteColId == Connection.MicrosoftConnections[0].TenantId) != null)
            {
                isJobExist = true;
            }
            else if (userPreference != null)
            {
                isJobExist = userPreference.TenantId.Equals(Connection.MicrosoftConnections[0].TenantId);
            }

            return isJobExist;
        }

        /// <summary>
        /// Reloads jobs from SQLite and returns the Id of the tenant-wide job for the current
        /// tenant, or the default Guid value when none matches.
        /// </summary>
        private async Task<Guid> GetCentralAdminJobId()
        {// FetchScheduledDataCollection
            using (ISqliteManager sqliteManager = GovernanceBaseFactory.GetInstance<ISqliteManager>())
            {
                _scheduledJobs= await sqliteManager.GetDataCollectionJobsAsync();
            }
            var scheduleJob = _scheduledJobs.FirstOrDefault(job => job.IsEntireTenantSync && job.SiteColId == Connection.MicrosoftConnections[0].TenantId);
            if (scheduleJob != null) return scheduleJob.Id;
            return new Guid();
        }

        /// <summary>
        /// Opens a fixed audit log search page through Process.Start with the shell's default
        /// handler; a failure to start is logged only.
        /// </summary>
        public void OpenUrl()
        {
            try
            {
                Process.Start("https://compliance.microsoft.com/auditlogsearch");
            }
            catch (Exception e)
            {
                GovernanceConfig.Logger.LogException(e, "");
            }
        }
        
        /// <summary>
        /// Replaces _resourcesHasNoJobs with a fresh list of every site collection, discarding
        /// earlier entries, so a partition step must follow before the list means "without jobs".
        /// </summary>
        private async Task FetchSiteCollections()
        {//FetchSiteCollections
            GovernanceConfig.Logger.LogInfoMessage("[FetchSiteCollections]: Started");
            using (ISPDataProvider spDataProvider = GovernanceBaseFactory.GetInstance<ISPDataProvider>())
            {
                _resourcesHasNoJobs = await spDataProvider.GetSiteCollectionsAsync(Connection);
            }
            GovernanceConfig.Logger.LogInfoMessage("[FetchSiteCollections]: Completed");
        }

        /// <summary>
        /// Loads every team through Graph into _teamHasNoJobs, replacing the previous list.
        /// </summary>
        private async Task FetchTeams()
        {
            var msConnection =await Connection.GetGraphAuthContext();
            var teamsGovernanceClient = new GraphClient.TeamsGovernanceClient(msConnection, GovernanceConfig);
            _teamHasNoJobs = await teamsGovernanceClient.GetTeams();
        }
        /// <summary>
        /// Iterates over a copy because removing from the list inside its own foreach would throw.
        /// Each resource is searched linearly in _scheduledJobs; for example 3 resources with one
        /// matching job leave 2 in the no-jobs list and move 1.
        /// </summary>
        private void FindResouceHaveJobs()
        {
            foreach (var resource in _resourcesHasNoJobs.ToList())
            {
                if (_scheduledJobs.FirstOrDefault(job => job.SiteColId == resource.ID) != null)
                {
                    _resourcesHasJobs.Add(resource);
                    _resourcesHasNoJobs.Remove(resource);
                }
            }
        }
        /// <summary>
        /// Needs _teamJobs to be loaded first; each team with a job whose TeamId equals the team Id
        /// moves to _teamHasJobs.
        /// </summary>
        private void FindTeamsHaveJobs()
        {
            foreach (var team in _teamHasNoJobs.ToList())
            {
                if (_teamJobs.FirstOrDefault(job => job.TeamId == team.Id) != null)
                {
                    _teamHasJobs.Add(team);
                    _teamHasNoJobs.Remove(team);
                }
            }
        }

        /// <summary>
        /// Fills Connection with consent and cookies and returns that same instance. An empty
        /// SiteUrl marks a Microsoft connection, whose first entry supplies the basic credentials.
        /// When consent data comes back, the user sees the requested scopes; accepting stores new
        /// Microsoft connections from the consent code, declining shows a message. Consent errors
        /// are shown and logged, but the cookie step still runs.
        /// </summary>
        public async Task<Connection> FetchConnectionCookies()
        {
           
            GovernanceConfig.Logger.LogInfoMessage("[GetConnectionCookies]: Fetch Cookies Started");
            var isMicrosoftConnection = string.IsNullOrEmpty(Connection.SiteUrl);
            try
            {
                if (isMicrosoftConnection)
                {
                    Connection.Credentials = new Basic()
                    {
                        UserName = Connection.MicrosoftConnections[0].DisplayableId,
                        DecryptedPassword = Connection.MicrosoftConnections[0].Password
                    };
                }
                ConnectionHelper connectionHelper = new ConnectionHelper();
                SKPageResponse response = await connectionHelper.GetConsentData(Connection);
                if (response != null)
                {
                    List<ADPermissionScope> scopes = await Task.Run(()=>OAuth2.GetScopes(response));
                    // Names the consent dialog after the first Microsoft connection's
                    // DisplayableId, or the credentials' user name when there is none.
                    var userName = Connection.MicrosoftConnections.Count > 0
                        ? Connection.MicrosoftConnections[0].DisplayableId
                        : Connection.Credentials.UserName;
                    TeamsConsentDialogViewModel consentDialog = new TeamsConsentDialogViewModel(userName,
                        "SharePoint",
                        scopes);
                    ModalPopupResult consentDialogresult =
                        await DialogManager.ShowModalPopup(consentDialog, this);
                    if (consentDialogresult.Result == MetroDialogResult.Ok)
                    {
                        // Each accepted consent yields a code that is exchanged through
                        // AddOrUpdateMicrosoftConnections for this SiteUrl.
                        string codeAfterConsent = OAuth2.Consent(response);
                        await Connection.AddOrUpdateMicrosoftConnections(new SharePointAuth(),
                            codeAfterConsent, null, Connection.SiteUrl);
                        Connection.IsAccessTokenAuth = true;
                    }
                    else
                    {
                        await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null,
                                $"The Cyrenex App requires permissions. Please review and Consent to perform the migrations."),
                            this);
                    }
                }
            }
            catch (Exception ex)
            {
                await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex,
                        "An error occurred during the operation: " + ex.Message),
                    this);
                GovernanceConfig.Logger.LogException(ex, "");
            }
            using (SPHelperMethods spHelper = new SPHelperMethods(GovernanceConfig))
            {
                string siteUrl = string.Empty;
                // Microsoft connections have no SiteUrl, so the tenant root site URL is fetched
                // through Graph.
                if (isMicrosoftConnection)
                {
                    using (GraphBaseClient client = new GraphBaseClient(Connection.MicrosoftConnections[0], GovernanceConfig))
                    {
                        siteUrl = await client.GetRootsiteurl();
                    }
                }
                else
                {
                    siteUrl = Connection.SiteUrl;
                }
                // With no site URL the cookies are left unchanged.
                if (!string.IsNullOrEmpty(siteUrl))
                {
                    // Cookies are read on a thread-pool thread and stored on the first Microsoft
                    // connection or on the connection itself, matching where the site URL came
                    // from.
                    var cookies = await Task.Run(() => spHelper.GetCookiesForOnline(siteUrl, Connection.Credentials));
                    if (isMicrosoftConnection)
                    {
                        Connection.MicrosoftConnections[0].Cookies = cookies;
                    }
                    else
                    {
                        Connection.Cookies = cookies;
                    }
                }
            }
            GovernanceConfig.Logger.LogInfoMessage("[GetConnectionCookies]: Fetch Cookies completed");
            return Connection;
        }

        /// <summary>
        /// Hides the add-connection panel and returns to the home screen.
        /// </summary>
        public void NavigateToPreviousScreen()
        {
            AddConnectionDialogVisibility = Visibility.Collapsed;
        }
        
        #region Event handler

        /// <summary>
        /// Marks the license expired and replaces any existing LicenseDialog with one copying the
        /// message dialog's display settings; StartManage shows it on its next run.
        /// </summary>
        public void Handle(ShowLicenseDialogMessage message)
        { 
            MigratorClientContext.Current.IsLicenseExpired = true;
            var dialog = message.Dialog;
            LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
            {
                ShowLicense = dialog.ShowLicense, ShowLicenseExpired = dialog.ShowLicenseExpired,
                ExpiredTitle = dialog.ExpiredTitle, ExpiredMessage = dialog.ExpiredMessage
            };
        }

        /// <summary>
        /// Expired and limit-exceeded messages both mark the license expired and build a dialog
        /// only when none exists; the expiry text differs for trial licenses. Any other message
        /// clears the expired flag, closes a pending dialog unless its activation succeeded, and
        /// drops it.
        /// </summary>
        public void Handle(LicenseExpiredMessage message)
        {
            if (message.IsExpired)
            {
                MigratorClientContext.Current.IsLicenseExpired = true;
                if (LicenseDialog != null) return;
                LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
                {
                    ShowLicenseExpired = true,
                    ExpiredTitle = "License Expired",
                    ExpiredMessage = MigratorClientContext.Current.LicenseInfo?.IsTrial == true ? SKConstant.TrailLicenseExpiredMessage : SKConstant.LicenseExpiredMessage
                };
            }
            else if(message.IsLimitExceeded)
            {
                MigratorClientContext.Current.IsLicenseExpired = true;
                if (LicenseDialog != null) return;
                LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
                {
                    ShowLicenseExpired = true,
                    ExpiredTitle = "Data Limit Exceeded",
                    ExpiredMessage = SKConstant.DataUsageExceededMessage
                };
            }
            else
            {
                MigratorClientContext.Current.IsLicenseExpired = false;
                if (LicenseDialog != null && !LicenseDialog.ActivationSuccess) LicenseDialog.Close();
                LicenseDialog = null;
            }
        }

        /// <summary>
        /// Reacts only to requests from this screen: shows the add-connection panel seeded with the
        /// text typed in the dropdown.
        /// </summary>
        public override void Handle(AddConnectionMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                AddConnectionDialogVisibility = Visibility.Visible;
                AddGovernanceConnectionViewModel.Initialize(ConnectionDropdownViewModel.SearchText);
            }
        }

        /// <summary>
        /// Reloads the dropdown, then selects the message's connection in two cases, since
        /// &amp;&amp; binds tighter than ||: an Add from this screen, or an Update from any screen
        /// while the current connection is not access-token auth. Otherwise an existing selection
        /// is swapped for the reloaded entry with the same SiteUrl.
        /// </summary>
        public void Handle(AutoConnectMessage message)
        {
            ConnectionDropdownViewModel.LoadConnections();
            // The first case closes the add-connection panel as well.
            if (message.ViewModelId == ViewModelId && message.Mode == ConnectionSaveMode.Add ||
                (message.Mode == ConnectionSaveMode.Update && Connection != null && Connection.IsAccessTokenAuth==false))
            {
                ConnectionDropdownViewModel.Connection = Connection = message.Connection;
                AddConnectionDialogVisibility = Visibility.Collapsed;
            }
            else if (message.Connection != null && Connection != null)
            {
                // Picks the reloaded instance so the dropdown holds an object from its own list.
                var connection = ConnectionDropdownViewModel.Connections.FirstOrDefault(s =>
                    message.Connection.SiteUrl.EqualInvariant(s.SiteUrl));
                if (connection != null)
                {
                    ConnectionDropdownViewModel.Connection = Connection = connection;
                }
            }
        }

        /// <summary>
        /// After a reload, reselects the Microsoft connection whose credentials user name matches
        /// the message's DisplayableId, only when a connection was already selected.
        /// </summary>
        public void Handle(AutoConnectMicrosoftConnectionMessage message)
        {
            ConnectionDropdownViewModel.LoadConnections();
            if (message.MicrosoftConnection != null && Connection != null)
            {
                var connection = ConnectionDropdownViewModel.Connections.FirstOrDefault(s =>
                    s.IsMicrosoftConnection &&
                    message.MicrosoftConnection.DisplayableId.EqualInvariant(s.Credentials.UserName));
                if (connection != null)
                    Connection = ConnectionDropdownViewModel.Connection = connection;
            }
        }

        /// <summary>
        /// Closes the add-connection panel only for close messages from this screen about that
        /// dialog type.
        /// </summary>
        public override void Handle(CloseDialogMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddGovernanceConnectionViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        #endregion Event handler
    }
}

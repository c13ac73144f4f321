/*
 * Drives a two-step wizard that picks a SharePoint connection and then opens a data collection job
 * editor for sites that have no job yet. Screen changes all go through NavigateToScreen, which
 * updates the wizard step bar, shows one panel and, on the job step, runs CanShowDataCollectionJob
 * before building the job editor. That check validates the connection, gets consent and cookies,
 * loads stored jobs from the local SQLite store, and splits the site collections into the two
 * resource lists handed to the editor. The class reacts only to event aggregator messages that
 * carry its own ViewModelId. Any failure while opening a screen logs the error, returns to the
 * previous screen and shows the exception details.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Governance.Teams;
using Cyrenex.SPMigrator.SKModels.Graph;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.TeamsConsentDialog;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ConnectionControl;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using ConnectionsControlViewModel = Cyrenex.SPMigrator.WPF.App.Governance.Controls.ConnectionControl.ConnectionsControlViewModel;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class CreateNewDataCollectionJobViewModel : BaseScreen,
        IHandle<NavigationMessage>,
        IHandle<CloseDialogMessage>,
        IHandle<ResetTeamValuesMessage>
    {
        /// <summary>
        /// Mirrors the integer value of the CreateJobScreen being shown; it starts at 1 and is
        /// compared against the new target in ActivateScreen.
        /// </summary>
        int currentScreenNumber = 1;
        WizardInfoViewModel wizardInfoViewModel;
        Visibility connectionControlVisibility;
        ConnectionsControlViewModel connectionsControlViewModel;
        DataCollectionJobViewModel dataCollectionJobViewModel;
        Visibility jobVisibility = Visibility.Collapsed;
        /// <summary>
        /// Site collections still without a job, filled by FetchSiteCollections or the single-site
        /// check, and drained by FindResouceHaveJobs.
        /// </summary>
        List<Resource> _resourcesHasNoJobs = new List<Resource>();
        /// <summary>
        /// Team lists filled by FetchTeams and split by FindTeamsHaveJobs against _teamJobs.
        /// </summary>
        List<MSGroup> _teamHasNoJobs = new List<MSGroup>();
        /// <summary>
        /// Site collections matched to a stored job; it and the list above are cleared before each
        /// check and passed to the job editor.
        /// </summary>
        List<Resource> _resourcesHasJobs = new List<Resource>();
        List<MSGroup> _teamHasJobs = new List<MSGroup>();
        IGovernanceBaseFactory _governanceBaseFactory;
        GovernanceConfigPackage _governanceConfigPackage;
        /// <summary>
        /// Every stored data collection job, reloaded from SQLite by each call to
        /// IsSiteCollectionJobExist.
        /// </summary>
        List<DataCollectionJob> _scheduledJobs;
        List<TeamJob> _teamJobs;
        public WizardInfoViewModel WizardInfoViewModel
        {
            get
            {
                return wizardInfoViewModel;
            }
            set
            {
                wizardInfoViewModel = value;
                NotifyOfPropertyChange(() => WizardInfoViewModel);
            }
        }

        public int CurrentScreenNumber
        {
            get
            {
                return currentScreenNumber;
            }
            set
            {
                currentScreenNumber = value; NotifyOfPropertyChange(() => CurrentScreenNumber);
            }
        }
        public Visibility ConnectionControlVisibility
        {
            get
            {
                return connectionControlVisibility;
            }
            set
            {
                connectionControlVisibility = value;
                NotifyOfPropertyChange(() => ConnectionControlVisibility);
            }
        }
        public ConnectionsControlViewModel ConnectionsControlViewModel
        {
            get
            {
                return connectionsControlViewModel;
            }
            set
            {
                connectionsControlViewModel = value;
                NotifyOfPropertyChange(() => ConnectionsControlViewModel);
            }
        }
        public DataCollectionJobViewModel DataCollectionJobViewModel
        {
            get
            {
                return dataCollectionJobViewModel;
            }
            set
            {
                dataCollectionJobViewModel = value;
                NotifyOfPropertyChange(() => DataCollectionJobViewModel);
            }
        }
        public Visibility JobVisibility
        {
            get
            {
                return jobVisibility;
            }
            set
            {
                jobVisibility = value;
                NotifyOfPropertyChange(() => JobVisibility);
            }
        }
        /// <summary>
        /// Subscribes before anything else so the wizard's navigation and close messages reach this
        /// instance. It then builds the two-step wizard and opens the connection screen. That case
        /// has no await, so it finishes before the constructor returns.
        /// </summary>
        public CreateNewDataCollectionJobViewModel(IEventAggregator eventAggregator, IGovernanceBaseFactory governanceBaseFactory, IMetroDialogManager dialogManager, Guid parentId) : base(eventAggregator)
        {
            _governanceBaseFactory = governanceBaseFactory;
            _governanceConfigPackage = governanceBaseFactory.GovernanceConfigPackage;
            EventAggregator = eventAggregator;
            DialogManager = dialogManager;
            EventAggregator.Subscribe(this);
            ParentViewModelId = parentId;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), ViewModelId)
            { WizardName = "Create Data Collection Wizard", WizardDescription = "2 steps to include for creating data collection job", ModuleHeader = "Governance", ModuleDescription = "Creating new data collection job" };
            NavigateToScreen(CreateJobScreen.Connection);
        }
        /// <summary>
        /// Each StepNumber must equal the step's index plus one, because ActivateScreen finds the
        /// previous step at WizardSteps[StepNumber - 2]. TeamScreenName must parse back to a
        /// CreateJobScreen value.
        /// </summary>
        List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep { Title = "Connect to Source", Description = "Connect to your source connection", StepNumber = 1,TeamScreenName=CreateJobScreen.Connection.ToString() },
                new WizardStep { Title = "Create Data Collection Job", Description = "Choose data collection job", StepNumber = 2, TeamScreenName = CreateJobScreen.CreateJob.ToString(),IsLastRecord = true }
            };
        }
        /// <summary>
        /// Screen numbers are the enum's integer values, so stepping moves one value up or down.
        /// From CreateJob with isPrevious set, CurrentScreenNumber - 1 lands on the value before
        /// it.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((CreateJobScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }
        /// <summary>
        /// This is async void, so callers never wait for it and exceptions never reach them.
        /// Failures are handled in the catch block. IsBusy stays true across the awaits and is
        /// cleared only in finally.
        /// </summary>
        async void NavigateToScreen(CreateJobScreen screenName)
        {
            try
            {
                IsBusy = true;
                // Must run before CurrentScreenNumber changes, because ActivateScreen compares the
                // old number with the target to tell backward from forward moves.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                switch (screenName)
                {
                    case CreateJobScreen.Connection:
                        // The connection panel is created once and reused, so going back keeps the
                        // chosen connection.
                        if (ConnectionsControlViewModel == null)
                        {
                            ConnectionsControlViewModel = new ConnectionsControlViewModel(_governanceBaseFactory, EventAggregator, ViewModelId, (int)FeatureName.ConnectionFromJob);
                        }
                        ConnectionControlVisibility = Visibility.Visible;
                        break;
                    case CreateJobScreen.CreateJob:
                        IsBusy = true;
                        // An existing job editor is reused. It is rebuilt only after
                        // ResetScreen(Connection) sets it to null.
                        if (DataCollectionJobViewModel == null)
                        {
                            _resourcesHasJobs.Clear();
                            _resourcesHasNoJobs.Clear();
                            if (await CanShowDataCollectionJob())
                            {
                                // Gets the lists as they stand after the check.
                                // FetchSiteCollections may have swapped _resourcesHasNoJobs for a
                                // new list, so the field is read here rather than earlier.
                                DataCollectionJobViewModel = new DataCollectionJobViewModel(_governanceBaseFactory, EventAggregator, DialogManager, ViewModelId)
                                {
                                    Connection = ConnectionsControlViewModel.SelectedConnection,
                                    ResourcesHasNoJobs = _resourcesHasNoJobs,
                                    ResourceHasJobs = _resourcesHasJobs,
                                    IsFromSettings = true
                                };
                                await DataCollectionJobViewModel.Initialize();
                            }
                            else
                            {
                                // Every candidate already has a job, so the user is told and sent
                                // back one screen. The break skips showing the job panel.
                                await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Info, "Data collection job is already exist for this connection."), this);
                                NavigateToNextScreen(true);
                                break;
                            }
                        }
                        JobVisibility = Visibility.Visible;
                        NotifyOfPropertyChange(() => DisplayName);
                        break;
                }
            }
            catch (Exception ex)
            {
                _governanceConfigPackage.Logger.LogException(ex);
                // Set one below the failing screen before SwitchToPreviousView navigates there.
                // The previous screen is then treated as a backward move.
                CurrentScreenNumber = (int)screenName - 1;
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true when at least one target still needs a job. The connection is rejected with
        /// an exception if it is not SharePoint Online, if it is a subsite (a known root URL that
        /// differs from the site URL), or if a non-Microsoft connection's user is not site
        /// collection admin. Exceptions are logged and rethrown so NavigateToScreen can go back and
        /// show them.
        /// </summary>
        private async Task<bool> CanShowDataCollectionJob()
        {
            try
            {
                _governanceConfigPackage.Logger.LogInfoMessage("[CanShowDataCollectionJob] Job checking started");

                var connection = ConnectionsControlViewModel.SelectedConnection;
                if (connection.SPVersion != SharePointVersion.SPO)
                {
                    throw new Exception("Cyrenex Governance not supported on SharePoint On-Premise. \nPlease upgrade to SharePoint Online version in order to use our new SharePoint Governance module.");
                }
                if (!string.IsNullOrEmpty(connection.RootSiteUrl) && !SKHelper.IsSameUrl(connection.RootSiteUrl, connection.SiteUrl))
                {
                    throw new Exception("Subsite connections are not allowed. Please connect either tenant or site collection to perform governance analysis.");
                }

                // Cookies and consent are gathered only for connections whose authentication type
                // is not ExchangeOnline.
                connection.IsAccessTokenAuth = true;
                if (connection.AuthenticationType != AuthenticationType.ExchangeOnline)
                {
                    await GetConnectionCookies(connection);
                }

                MicrosoftConnection msConnection = await connection.GetGraphAuthContext();
                using (var spDataProvider = _governanceBaseFactory.GetInstance<ISPDataProvider>())
                {
                    _governanceConfigPackage.Logger.LogInfoMessage("[CanShowDataCollectionJob] Get Current user started");
                    var user = await spDataProvider.GetCurrentUser(msConnection);
                    // Records the tenant id from the signed-in user on the first Microsoft
                    // connection. IsCentralAdminJobExist matches tenant-wide jobs by this id.
                    connection.MicrosoftConnections[0].TenantId = user.TenantId;
                    if (!connection.IsMicrosoftConnection && !await spDataProvider.IsCurrentUserSiteAdmin(connection, connection.SiteUrl))
                    {
                        throw new Exception("Site collection administrator privileges are required to perform governance analysis.");
                    }
                }

                bool canShowJobCreationPopup = false;
                using (var sqliteManager = _governanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    sqliteManager.CyrenexBaseConfig = _governanceConfigPackage;
                    // Prefers the credential user name, then the first Microsoft connection's
                    // displayable id, else an empty string.
                    string loginName = connection.Credentials != null ? connection.Credentials.UserName : (connection.MicrosoftConnections != null && connection.MicrosoftConnections.Count > 0) ? connection.MicrosoftConnections[0].DisplayableId : string.Empty;
                    using (var spDataProvider = _governanceBaseFactory.GetInstance<ISPDataProvider>())
                    {
                        var user = await spDataProvider.GetCurrentUser(msConnection);
                        if (connection.MicrosoftConnections != null)
                            connection.MicrosoftConnections[0].TenantId = user.TenantId;
                    }
                    canShowJobCreationPopup = string.IsNullOrEmpty(loginName);
                    // The result is the opposite of whether jobs already cover the connection's
                    // targets.
                    canShowJobCreationPopup = !await IsSiteCollectionJobExist();
                }
                _governanceConfigPackage.Logger.LogInfoMessage("[CanShowDataCollectionJob] Job checking completed");
                return canShowJobCreationPopup;
            }
            catch (Exception ex)
            {
                _governanceConfigPackage.Logger.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Decides whether jobs already cover the connection and fills the resource lists as a side
        /// effect. On any exception it logs and returns the flag as reached so far, which is false
        /// unless a branch had already set it.
        /// </summary>
        private async Task<bool> IsSiteCollectionJobExist()
        {
            bool isJobExist = false;
            try
            {
                _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] Started");

                var connection = ConnectionsControlViewModel.SelectedConnection;
                using (var sqliteManager = _governanceBaseFactory.GetInstance<ISqliteManager>())
                {
                    // The stored jobs are loaded first because every branch below matches
                    // resources against them.
                    _scheduledJobs = await sqliteManager.GetDataCollectionJobsAsync();
                    // An empty SiteUrl marks a tenant-level (Microsoft 365) connection, so all
                    // site collections are fetched and checked.
                    if (string.IsNullOrEmpty(connection.SiteUrl))
                    {
                        _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] M365  job checking completed");

                        await FetchSiteCollections(connection);

                        if (connection.IsCentralAdmin)
                        {
                            isJobExist = IsCentralAdminJobExist(connection, isJobExist);
                        }
                        else
                        {
                            FindResouceHaveJobs();
                        }

                        // For a non-central-admin tenant connection, a job exists only when every
                        // site collection has one. For example, 4 sites with 4 matching jobs leave
                        // 0 without a job, so the flag is true.
                        isJobExist = isJobExist || _resourcesHasNoJobs.Count == 0;

                        _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] M365  job checking completed");
                    }
                    else
                    {
                        if (connection.IsCentralAdmin)
                        {
                            await FetchSiteCollections(connection);
                            isJobExist = IsCentralAdminJobExist(connection, isJobExist);
                            _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] SP Central admin job checking completed");
                        }
                        else
                        {
                            _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] SC job checking started");

                            using (var spDataProvider = _governanceBaseFactory.GetInstance<ISPDataProvider>())
                            {
                                // A single site collection connection: the site is read as one
                                // Resource and looked up by ID in the active site collection
                                // table.
                                var res = await spDataProvider.GetSite(connection, 0);
                                isJobExist = await sqliteManager.GetActiveSCBySiteColIdAsync(res.ID) != null;

                                if (isJobExist)
                                {
                                    _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] Checking old job is deleted started");
                                    // An active record can belong to a soft-deleted job. If the
                                    // stored job list has an entry for this site, that entry's
                                    // IsSoftDelete flag decides the result.
                                    var oldJob = _scheduledJobs.FirstOrDefault(job => job.SiteColId == res.ID);
                                    if (oldJob != null)
                                        isJobExist = oldJob.IsSoftDelete == false;
                                }


                                // Any non-deleted stored job for the site sets the flag. Whenever
                                // this lookup does not set it, the site is added to the no-job
                                // list for the editor.
                                if (!isJobExist && _scheduledJobs.FirstOrDefault(job => job.SiteColId == res.ID && job.IsSoftDelete == false) is not null)
                                {
                                    isJobExist = true;
                                }
                                else
                                {
                                    _resourcesHasNoJobs.Add(res);
                                }
                            }

                            _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist] SC job checking completed");
                        }
                    }
                }
                _governanceConfigPackage.Logger.LogInfoMessage("[IsSiteCollectionJobExist]: Completed");
            }
            catch (Exception ex)
            {
                _governanceConfigPackage.Logger.LogException(ex);
            }
            return isJobExist;
        }

        /// <summary>
        /// Returns true right away when a non-deleted tenant-wide or central admin job is stored
        /// under the first Microsoft connection's tenant id. Otherwise it splits the fetched sites
        /// and returns true only if none is left without a job, for example 3 sites with 2 matched
        /// jobs leave 1, giving false. The incoming flag is OR-ed into the second result.
        /// </summary>
        private bool IsCentralAdminJobExist(Connection connection, bool isJobExist)
        {
            if (connection.MicrosoftConnections != null
                && _scheduledJobs.FirstOrDefault(job => (job.IsEntireTenantSync || job.IsCentralAdmin) && job.IsSoftDelete == false && job.SiteColId == connection.MicrosoftConnections[0].TenantId) is not null)
            {
                isJobExist = true;
            }
            else
            {
                FindResouceHaveJobs();
                isJobExist = isJobExist || _resourcesHasNoJobs.Count == 0;
            }

            return isJobExist;
        }

        /// <summary>
        /// Replaces _resourcesHasNoJobs with the full site collection list only when Microsoft
        /// connections exist. Otherwise the list stays as it was cleared.
        /// </summary>
        private async Task FetchSiteCollections(Connection connection)
        {
            _governanceConfigPackage.Logger.LogInfoMessage("[FetchSiteCollections] Started");
            if (connection.MicrosoftConnections != null)
            {
                using (var spDataProvider = _governanceBaseFactory.GetInstance<ISPDataProvider>())
                {
                    _resourcesHasNoJobs = await spDataProvider.GetSiteCollectionsAsync(connection);
                }
            }
            _governanceConfigPackage.Logger.LogInfoMessage("[FetchSiteCollections] Completed");
        }
        /// <summary>
        /// Reads the tenant's teams through a Graph client built from the connection's auth context
        /// and replaces _teamHasNoJobs with them.
        /// </summary>
        private async Task FetchTeams(Connection connection)
        {
            var msConnection = await connection.GetGraphAuthContext();
            TeamsGovernanceClient teamsGovernanceClient = new TeamsGovernanceClient
                (msConnection, _governanceConfigPackage);
            _teamHasNoJobs = await teamsGovernanceClient.GetTeams();
        }
        /// <summary>
        /// Moves each site whose ID matches any stored job's SiteColId, soft-deleted or not, into
        /// _resourcesHasJobs. It loops over a copy so that removing items from the original list
        /// does not break the enumeration.
        /// </summary>
        private void FindResouceHaveJobs()
        {
            foreach (Resource resource in _resourcesHasNoJobs.ToList())
            {
                if (_scheduledJobs.FirstOrDefault(job => job.SiteColId == resource.ID) is not null)
                {
                    _resourcesHasJobs.Add(resource);
                    _resourcesHasNoJobs.Remove(resource);
                }
            }
        }
        /// <summary>
        /// Same split for teams, matching TeamId against _teamJobs and looping over a copy for the
        /// same reason.
        /// </summary>
        private void FindTeamsHaveJobs()
        {
            foreach (var team in _teamHasNoJobs.ToList())
            {
                if (_teamJobs.FirstOrDefault(job => job.TeamId == team.Id) is not null)
                {
                    _teamHasJobs.Add(team);
                    _teamHasNoJobs.Remove(team);
                }
            }
        }

        /// <summary>
        /// Fills the connection in place and returns the same instance. For a tenant-level
        /// connection (empty SiteUrl) it first builds basic credentials from the first Microsoft
        /// connection. If the consent check returns data, the user must approve the listed scopes,
        /// and declining throws. Cookies are then fetched for the tenant root site or the
        /// connection's own site URL.
        /// </summary>
        public async Task<Connection> GetConnectionCookies(Connection connection)
        {
            bool isMicrosoftConnection = string.IsNullOrEmpty(connection.SiteUrl);
            try
            {
                if (isMicrosoftConnection && connection.MicrosoftConnections != null)
                {
                    connection.Credentials = new Basic
                    {
                        UserName = connection.MicrosoftConnections[0].DisplayableId,
                        DecryptedPassword = connection.MicrosoftConnections[0].Password,
                    };
                }
                ConnectionHelper connectionHelper = new ConnectionHelper();
                var response = await connectionHelper.GetConsentData(connection);
                if (response != null)
                {
                    // Scope parsing runs on a thread-pool thread so the UI thread stays free while
                    // the dialog is prepared.
                    var scopes = await Task.Run(() => OAuth2.GetScopes(response));
                    var consentDialog = new TeamsConsentDialogViewModel(connection.MicrosoftConnections[0].DisplayableId, "SharePoint", scopes);
                    var consentDialogresult = await DialogManager.ShowModalPopup(consentDialog, this);
                    if (consentDialogresult.Result == MetroDialogResult.Ok)
                    {
                        string codeAfterConsent = OAuth2.Consent(response);
                        // Stores the token gained from the consent code on the connection. That is
                        // why it switches to access token auth afterwards.
                        await connection.AddOrUpdateMicrosoftConnections(new SharePointAuth(null), codeAfterConsent, siteUrl: connection.SiteUrl);
                        connection.IsAccessTokenAuth = true;
                    }
                    else
                    {
                        throw new Exception("The Cyrenex App requires permissions. Please review and Consent to perform the migrations.");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            using (var spHelper = new SPHelperMethods(_governanceConfigPackage))
            {
                string siteUrl = string.Empty;
                if (isMicrosoftConnection && connection.MicrosoftConnections != null)
                {
                    using (var client = new GraphBaseClient(connection.MicrosoftConnections[0], _governanceConfigPackage))
                    {
                        siteUrl = await client.GetRootsiteurl();
                    }
                }
                else
                {
                    siteUrl = connection.SiteUrl;
                }
                // If no site URL could be found, no cookies are set and the connection is returned
                // unchanged in that respect.
                if (!string.IsNullOrEmpty(siteUrl))
                {
                    List<Cookie> cookies = await Task.Run(() => spHelper.GetCookiesForOnline(siteUrl, connection.Credentials));

                    if (isMicrosoftConnection)
                    {
                        connection.MicrosoftConnections[0].Cookies = cookies;
                    }
                    else
                    {
                        connection.Cookies = cookies;
                    }
                }
            }
            return connection;
        }
        /// <summary>
        /// On a backward move only the active flags change, and the step before the active one gets
        /// a white connector. On a forward move the target step is also enabled and the step before
        /// it is marked completed. Steps already enabled stay enabled either way.
        /// </summary>
        void ActivateScreen(CreateJobScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }
            }
            else
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    }
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        var wizardStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        wizardStep.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        wizardStep.IsCompleted = true;
                    }

                }
            }
        }
        /// <summary>
        /// Maps a step number back to the screen via the step's TeamScreenName. If parsing fails,
        /// the enum's default value is returned.
        /// </summary>
        CreateJobScreen GetScreenNameByStepNumber(int number)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out CreateJobScreen screenSelected);
            return screenSelected;
        }

        /// <summary>
        /// Clears state for the failing screen, hides every panel, reopens the screen before it and
        /// shows the exception details. The popup is not awaited.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, CreateJobScreen createJobScreen)
        {
            ResetScreen(createJobScreen);
            CollapseAllControls();
            NavigateToScreen(createJobScreen - 1);
            DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex, ex.GetExceptionMessage()), this);
        }
        /// <summary>
        /// Wizard step clicks arrive here, and only messages for this wizard's ViewModelId are
        /// acted on.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen((CreateJobScreen)message.ScreenNumber);
            }
        }
        /// <summary>
        /// Resets data for the given screen and un-completes the step bar from the current step
        /// onward.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                ResetScreen((CreateJobScreen)message.CurrentScreenNumber);
                ClearWizardSteps((CreateJobScreen)message.CurrentScreenNumber);
            }
        }
        /// <summary>
        /// Skips the steps before the current one. The current step keeps its active state but gets
        /// a gray connector, and every later step is fully reset. For example, on step 1 the second
        /// step becomes inactive, disabled and not completed.
        /// </summary>
        private void ClearWizardSteps(CreateJobScreen currentScreenName)
        {
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == step.StepNumber)
                {
                    step.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
                else
                {
                    step.IsActive = step.IsEnabled = step.IsCompleted = false;
                    step.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }
        /// <summary>
        /// Leaving the connection screen in a reset drops the job editor, so the next visit to
        /// CreateJob runs the job check again for a possibly different connection. Resetting
        /// CreateJob keeps everything.
        /// </summary>
        private void ResetScreen(CreateJobScreen createJobScreen)
        {
            switch (createJobScreen)
            {
                case CreateJobScreen.Connection:
                    DataCollectionJobViewModel = null;
                    break;
                case CreateJobScreen.CreateJob:
                    break;
            }
        }
        /// <summary>
        /// Hides both panels so that only the panel set by NavigateToScreen is visible afterwards.
        /// </summary>
        void CollapseAllControls()
        {
            Visibility visibility = Visibility.Collapsed;
            JobVisibility = visibility;
            ConnectionControlVisibility = visibility;
        }

        /// <summary>
        /// Asks the parent identified by ParentViewModelId to close this dialog.
        /// </summary>
        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, GetType(), true));
        }
        /// <summary>
        /// Reacts only when the job editor closes after saving. The message data is cast to the
        /// site URL pairs the current user could not access, and these are shown with the success
        /// count. After a five second delay the info dialog is awaited, the scheduled jobs list is
        /// asked to refresh, and then the wizard closes. Errors are only logged.
        /// </summary>
        public async void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                try
                {
                    IsBusy = true;
                    if (message.DialogType == typeof(DataCollectionJobViewModel))
                    {
                        var currentUserUnAuthorizedSiteUrls = (List<KeyValuePair<string, string>>)message.Data;

                        InformationDialogViewModel dialog = new InformationDialogViewModel(EventAggregator, Constant.Info, "Data Collection Job created successfully. Reports will be available after the completion of the Job.",
                               Visibility.Collapsed, string.Empty, DataCollectionJobViewModel.SuccessJobsCount, currentUserUnAuthorizedSiteUrls)
                        {
                            Module = MigrationModule.Governance
                        };
                        await Task.Delay(5000);
                        await DialogManager.ShowModalPopup(dialog, this);
                        EventAggregator.PublishOnUIThread(new UpdateGovernanceScheduledJobsMessage());
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    _governanceConfigPackage?.Logger?.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

    }
}

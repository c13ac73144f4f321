/*
 * Lets the user pick a Microsoft 365 connection as the source or destination of a migration. It
 * then signs that connection in and gets consent before moving the wizard to the next screen.
 * LoadConnections merges temporary and saved connections into an unfiltered master list, and
 * debounced search text filters that list into the bound MicrosoftConnections. Choosing a
 * connection publishes a reset for the current screen and writes the connection into
 * MigrationConfig. NavigateToNextScreen runs SharePoint and then Teams or Education sign-in
 * through CheckLoginAndConsentForSelectedConnection before publishing a NavigationMessage. Busy
 * state, errors and navigation all travel through the event aggregator, tagged with
 * ParentViewModelId.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Graph;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.TeamsConsentDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Slack;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls
{
    /// <summary>
    /// Also listens for the add/edit panel closing and for connection refresh requests, acting only
    /// on close messages whose ViewModelId matches ParentViewModelId.
    /// </summary>
    public class TeamsConnectionsControlViewModel : BaseWidgetScreen, IHandle<CloseAddDialogMessage>, IHandle<RefreshConnectionMessage>
    {
        /// <summary>
        /// Unfiltered master list that search filters from and that delete removes from. It is null
        /// until LoadConnections first runs and is rebuilt on every load.
        /// </summary>
        private List<MicrosoftConnection> _allMicrosoftConnections;
        private readonly IMicrosoftConnectionManager _microsoftConnectionManager;
        private Visibility addTeamsConnectionVisibility = Visibility.Collapsed;
        private Visibility isPreviousBtnVisible = Visibility.Visible;
        /// <summary>
        /// Handed to AddTeamConnectionViewModel and used for the delete confirmation; ShowConsent
        /// resolves its own manager from IoC instead.
        /// </summary>
        public IMetroDialogManager _dialogManager { get; }
        private BindableCollection<MicrosoftConnection> microsoftConnections;
        /// <summary>
        /// The list shown in the view, possibly filtered. Load and search replace it with a new
        /// collection, while DeleteConnection removes from it in place.
        /// </summary>
        public BindableCollection<MicrosoftConnection> MicrosoftConnections
        {
            get => microsoftConnections;
            set
            {
                microsoftConnections = value;
                NotifyOfPropertyChange(() => MicrosoftConnections);
            }
        }

        private AddTeamConnectionViewModel addTeamConnectionViewModel;
        public AddTeamConnectionViewModel AddTeamConnectionViewModel
        {
            get => addTeamConnectionViewModel;
            set
            {
                addTeamConnectionViewModel = value;
                NotifyOfPropertyChange(() => AddTeamConnectionViewModel);
            }
        }

        public Visibility AddTeamsConnectionVisibility
        {
            get => addTeamsConnectionVisibility;
            set
            {
                addTeamsConnectionVisibility = value;
                NotifyOfPropertyChange(() => AddTeamsConnectionVisibility);
            }
        }

        private MicrosoftConnection selectedTeamConnection;
        /// <summary>
        /// Every assignment, including null or the same value, first publishes
        /// ResetTeamValuesMessage for this screen and then copies the selection into
        /// MigrationConfig.
        /// </summary>
        public MicrosoftConnection SelectedTeamConnection
        {
            get => selectedTeamConnection;
            set
            {
                selectedTeamConnection = value;
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = GetScreenNumber(), ViewModelId = ParentViewModelId });
                FillMicrosoftConnection();
                NotifyOfPropertyChange(() => SelectedTeamConnection);
            }
        }

        public string SourceName
        {
            get => sourceName;
            set
            {
                sourceName = value;
                NotifyOfPropertyChange(() => SourceName);
            }
        }

        /// <summary>
        /// For SlackMigrator the current screen is the one before NextScreenNumber, so
        /// NextScreenNumber 4 gives 3. Other modules use fixed screens: 1 for a source and 3 for a
        /// destination.
        /// </summary>
        private int GetScreenNumber()
        {
            if (MigrationConfig.MigrationModule == MigrationModule.SlackMigrator)
            {
                return (NextScreenNumber - 1);
            }
            return ExplorerPosition == ExplorerPosition.Source ? 1 : 3;
        }

        private string sourceName;
        private ExplorerPosition explorerPosition;
        /// <summary>
        /// The setter also derives the add-button caption and hides the Previous button for a
        /// source, because the source screen is where the wizard starts.
        /// </summary>
        public ExplorerPosition ExplorerPosition
        {
            get => explorerPosition;
            set
            {
                explorerPosition = value;
                BtnName = value == ExplorerPosition.Source ? "+Add a New Source Connection" : "+Add a New Destination Connection";
                IsPreviousBtnVisible = value == ExplorerPosition.Source ? Visibility.Collapsed : Visibility.Visible;
                NotifyOfPropertyChange(() => ExplorerPosition);
            }
        }

        private System.Timers.Timer delayTimer;
        /// <summary>
        /// ExplorerPosition is set first so that BtnName and IsPreviousBtnVisible are filled before
        /// anything else. The timer is created here but not started, and its Elapsed handler is
        /// attached on the first search instead.
        /// </summary>
        public TeamsConnectionsControlViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, MigrationConfigPackage migrationConfigPackage, ExplorerPosition explorerPosition, Guid parentId, int nextScreenNumber, IMetroDialogManager metroDialogManager, SlackConnection slackConnection = default) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            ExplorerPosition = explorerPosition;
            // Debounce interval in milliseconds between the last keystroke and the search.
            delayTimer = new System.Timers.Timer(650);

            _microsoftConnectionManager = IoC.Get<IMicrosoftConnectionManager>();
            NextScreenNumber = nextScreenNumber;
            _dialogManager = metroDialogManager;
            if (ExplorerPosition == ExplorerPosition.Source)
                HeaderDescription = "Connect to your source Office 365 tenant.";
            else
                HeaderDescription = "Connect to your destination Office 365 tenant.";
            if(MigrationBaseFactory.MigrationConfig.MigrationModule == MigrationModule.SlackToTeamsMigrator)
            {
                // For Slack-to-Teams the same account must be used on both sides. The
                // null-conditional chain leaves the name empty when no Slack connection or admin
                // user was passed.
                InfoMessage = "Source and destination connections should be of same user. Connect with " + slackConnection?.AdminUser?.Name + " credentials.";
            }
        }

        private string btnName;
        public string BtnName
        {
            get => btnName;
            set
            {
                btnName = value;
                NotifyOfPropertyChange(() => BtnName);
            }
        }

        private string headerDescription;
        public string HeaderDescription
        {
            get => headerDescription;
            set
            {
                headerDescription = value;
                NotifyOfPropertyChange(() => HeaderDescription);
            }
        }

        public Visibility IsPreviousBtnVisible
        {
            get => isPreviousBtnVisible;
            set
            {
                isPreviousBtnVisible = value;
                NotifyOfPropertyChange(() => IsPreviousBtnVisible);
            }
        }
        /// <summary>
        /// _isFirstTimeSearched makes sure the Elapsed handler is subscribed only once. _isLoading
        /// makes SearchTextChanged ignore text changes made while connections are loading.
        /// </summary>
        private bool _isFirstTimeSearched;
        private bool _isLoading;
        private string infoMessage;

        public string InfoMessage
        {
            get => infoMessage;
            set
            {
                infoMessage = value;
                NotifyOfPropertyChange(() => InfoMessage);
            }
        }

        /// <summary>
        /// Called by System.Timers.Timer on a timer thread once the debounce delay has passed. The
        /// timer is disabled before searching so it does not fire again.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        /// Temporary connections are added before saved ones, and the combined list is sorted
        /// newest first by ConnectedDate. OrderByDescending is stable, so connections with equal
        /// dates keep the temporary-first order. The search text is cleared while _isLoading is
        /// set, so clearing it does not start the debounce timer. Failures are only logged, and
        /// finally always resets _isLoading and the busy indicator.
        /// </summary>
        public void LoadConnections()
        {
            try
            {
                SetBusy(true);
                _isLoading = true;
                ClearSearchText();
                ITemporaryMicrosoftConnectionManager temporaryMicrosoftConnectionManager = IoC.Get<ITemporaryMicrosoftConnectionManager>();
                List<MicrosoftConnection> temporaryMSConnections = temporaryMicrosoftConnectionManager.GetAllMicrosoftConnections();
                var connections = _microsoftConnectionManager.GetAllMicrosoftConnection();
                _allMicrosoftConnections = new List<MicrosoftConnection>();
                _allMicrosoftConnections.AddRange(temporaryMSConnections);
                _allMicrosoftConnections.AddRange(connections);
                MicrosoftConnections = new BindableCollection<MicrosoftConnection>(_allMicrosoftConnections.OrderByDescending(s => s.ConnectedDate));
                HasItems = MicrosoftConnections.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                _isLoading = false;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Return acts like a double-click. The event is marked handled so the key does not go on
        /// to other handlers.
        /// </summary>
        public void OnEnterKeyDown(EventArgs e)
        {
            KeyEventArgs keyEventArgs = e as KeyEventArgs;
            if (keyEventArgs.Key == Key.Return)
            {
                keyEventArgs.Handled = true;
                OnItemDoubleClick();
            }
        }

        /// <summary>
        /// Navigation needs a selection, so nothing happens when none is selected.
        /// </summary>
        public void OnItemDoubleClick()
        {
            if (SelectedTeamConnection != default)
                NavigateToNextScreen();
        }

        private Path callOutPathData;
        public Path CallOutPathData
        {
            get => callOutPathData;
            set
            {
                callOutPathData = value;
                NotifyOfPropertyChange(() => CallOutPathData);
            }
        }

        private string callOutText;
        public string CallOutText
        {
            get => callOutText;
            set
            {
                callOutText = value;
                NotifyOfPropertyChange(() => CallOutText);
            }
        }
        private int callOutWidth;
        public int CallOutWidth
        {
            get => callOutWidth;
            set
            {
                callOutWidth = value;
                NotifyOfPropertyChange(() => CallOutWidth);
            }
        }

        int callOutTxtblckWidth;
        public int CallOutTxtblckWidth
        {
            get => callOutTxtblckWidth;
            set
            {
                callOutTxtblckWidth = value;
                NotifyOfPropertyChange(() => CallOutTxtblckWidth);
            }
        }

        private int calOutVerticalOffset;
        public int CalOutVerticalOffset
        {
            get => calOutVerticalOffset;
            set
            {
                calOutVerticalOffset = value;
                NotifyOfPropertyChange(() => CalOutVerticalOffset);
            }
        }

        private int callOutHeight;
        public int CallOutHeight
        {
            get => callOutHeight;
            set
            {
                callOutHeight = value;
                NotifyOfPropertyChange(() => CallOutHeight);
            }
        }

        /// <summary>
        /// Builds a box with a downward pointer centred under it. For width 200 and height 50: text
        /// width 180, tipLeft 180/2-10 = 80, offset -90, boxBottom 45. The path is M 80,45 L90,55
        /// L100,45 L180,45 L180,0 L0,0 L0,45 L80,45, a 180x45 box with a 10-high tip at x 90.
        /// Integer division drops odd halves.
        /// </summary>
        public void MouseOverCallOut(int width, int height, string callOutText)
        {
            CallOutPathData = new Path();
            CallOutText = callOutText;
            string callOutPathFormat = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";
            CallOutWidth = width;
            CallOutHeight = height;
            // The text area is 20 narrower than the callout, and the path is drawn to the text
            // width, not the full width.
            CallOutTxtblckWidth = width - 20;
            int tipLeft = (CallOutTxtblckWidth / 2) - 10;//10 for trinagle
            CalOutVerticalOffset = -tipLeft - 10; //10 for trinagle
            int boxBottom = height - 5;

            // The twelve arguments fill placeholders 0–11 in order. {8} and {9} reuse the text
            // width and boxBottom for the top-right and bottom-left corners.
            CallOutPathData.Data = System.Windows.Media.Geometry.Parse(String.Format(callOutPathFormat, tipLeft, boxBottom, tipLeft + 10, boxBottom + 10, tipLeft + 20, boxBottom, CallOutTxtblckWidth, boxBottom, CallOutTxtblckWidth, boxBottom, tipLeft, boxBottom));
        }

        /// <summary>
        /// A fresh add view model is made on each call. It receives a copy of the list currently
        /// shown, which may be filtered, and is put in Save mode before the panel becomes visible.
        /// </summary>
        public void AddNewConnection()
        {
            AddTeamConnectionViewModel = new AddTeamConnectionViewModel(_microsoftConnectionManager, EventAggregator, MigrationBaseFactory, MigrationConfig, ParentViewModelId, MicrosoftConnections.ToList(), ExplorerPosition == ExplorerPosition.Source, _dialogManager);
            AddTeamConnectionViewModel.SaveMode = ConnectionSaveMode.Save;
            AddTeamsConnectionVisibility = Visibility.Visible;
            ClearSearchText();
        }

        /// <summary>
        /// The handler is subscribed only on the first change. When the timer is idle it is
        /// started; when it is running, disabling and re-enabling restarts the full 650 ms
        /// countdown. For example, with keys typed 300 ms apart, the search runs 650 ms after the
        /// last key. AutoReset is set to false only on the restart path, but DelayTimer_Elapsed
        /// disables the timer on the first path as well.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isLoading)
            {
                if (!_isFirstTimeSearched)
                {
                    delayTimer.Elapsed += DelayTimer_Elapsed;
                    _isFirstTimeSearched = true;
                }
                if (!delayTimer.Enabled)
                    delayTimer.Enabled = true;
                else
                {
                    delayTimer.AutoReset = false;
                    delayTimer.Enabled = false;
                    delayTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Matches ignore case against DisplayableId or, when present, TenantName. Empty text
        /// restores the whole master list, and HasItems follows the new count either way.
        /// </summary>
        public void SearchResources()
        {
            delayTimer.Enabled = false;
            if (!string.IsNullOrEmpty(SearchText))
            {
                MicrosoftConnections = new BindableCollection<MicrosoftConnection>(_allMicrosoftConnections.Where(c => c.DisplayableId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) || (!string.IsNullOrEmpty(c.TenantName) && c.TenantName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))));
            }
            else
            {
                MicrosoftConnections = new BindableCollection<MicrosoftConnection>(_allMicrosoftConnections);
            }
            HasItems = MicrosoftConnections.Count > 0;
        }

        /// <summary>
        /// Sign-in runs only for connections that have both a user name and a password; any other
        /// connection goes straight to finally and navigates. The order is SharePoint sign-in, a
        /// forced SharePoint consent if scopes are missing, an Education-or-Teams check, then Teams
        /// or Education sign-in. A declined consent sets IsExceptionOccured, so the early returns
        /// still run finally, which skips navigation and resets the flag.
        /// </summary>
        public async void NavigateToNextScreen()
        {
            try
            {
                SetBusy(true);
                if (!string.IsNullOrEmpty(SelectedTeamConnection.DisplayableId) && !string.IsNullOrEmpty(SelectedTeamConnection.Password))
                {
                    var basicAuth = new SharePointAuth(MigrationConfig.MigrationModule);
                    SKLogger.Log(null, "\n SharePoint consent in NavigateToNextScreen() method");
                    bool isVaild = await CheckLoginAndConsentForSelectedConnection(basicAuth);

                    if (!isVaild)
                        return;

                    // Scopes are compared by the value GetLastSplitValue("/") returns. A non-zero
                    // count means at least one scope SharePointAuth needs is missing from the
                    // connection, so sign-in is repeated with consent required.
                    if (basicAuth.Scopes.Select(s => s.GetLastSplitValue("/")).Except(SelectedTeamConnection.Scopes.Select(s => s.GetLastSplitValue("/"))).Count() != 0)
                    {
                        SKLogger.Log(null, "\n consent in scopes NavigateToNextScreen() method");
                        bool isVaildAfterConsent = await CheckLoginAndConsentForSelectedConnection(basicAuth, true);
                        if (!isVaildAfterConsent)
                            return;
                    }
                    SKLogger.Log(null, "\n TeamsAuth  in NavigateToNextScreen() method");
                    OAuth2V2 teamAuth;
                    // The client is only used to pick the auth type and, for Education, to fill a
                    // missing TenantId from the current user. It is disposed before the second
                    // sign-in.
                    using (TeamsClient teamsClient = new TeamsClient(SelectedTeamConnection, MigrationConfig))
                    {
                        bool isEducationTeams = await teamsClient.IsEducationTeamsConnection();
                        SKLogger.Log(null, $"\n checking is EducationTeams(){isEducationTeams}  in NavigateToNextScreen() method");
                        if (isEducationTeams)
                        {

                            teamAuth = new EducationAuth();
                            if (string.IsNullOrEmpty(SelectedTeamConnection.TenantId))
                            {
                                Cyrenex.SPMigrator.SKModels.MicrosoftUser microsoftUser = await teamsClient.GetCurrentUser();
                                SelectedTeamConnection.TenantId = microsoftUser.TenantId;
                            }
                            SelectedTeamConnection.AuthenticationModule = AuthenticationModule.EducationTeams;
                        }
                        else
                        {
                            SKLogger.Log(null, $"\n TeamsAuth passing with migration module {MigrationConfig.MigrationModule}  in NavigateToNextScreen() method");
                            teamAuth = new TeamsAuth(MigrationConfig.MigrationModule);
                            SelectedTeamConnection.AuthenticationModule = AuthenticationModule.TeamsMigrator;
                            SKLogger.Log(null, $"\n TeamsAuth in NavigateToNextScreen passing with migration module {SelectedTeamConnection.AuthenticationModule}");
                        }
                    }


                    SKLogger.Log(null, "\n Teams consent in NavigateToNextScreen() method");

                    // Consent is forced only when the chosen auth needs a scope that the
                    // connection, as updated by the SharePoint step, does not have.
                    bool isVaildAfterTeamsConsent = await CheckLoginAndConsentForSelectedConnection(teamAuth, teamAuth.Scopes.Select(s => s.GetLastSplitValue("/")).Except(SelectedTeamConnection.Scopes.Select(s => s.GetLastSplitValue("/")))?.Count() != 0);
                    if (!isVaildAfterTeamsConsent)
                        return;
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and published for the parent view. Setting
                // IsExceptionOccured stops finally from navigating.
                SKLogger.Log(null, $"\n Exception Occured in NavigateToNextScreen  innerException -{ex.InnerException}");
               IsExceptionOccured = true;
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { Exception = ex, ViewModelId = ParentViewModelId });
                MigrationConfig.Logger.LogException(ex, "");
                SKLogger.Log(null, "\n Exception Occured in NavigateToNextScreen message - " + ex.Message);


            }
            finally
            {
                SetBusy(false);
                // Navigation happens only when no exception or declined consent occurred. The flag
                // is then reset so the next attempt starts clean.
                if (!IsExceptionOccured)
                    EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
                IsExceptionOccured = false;
            }
        }

        /// <summary>
        /// Returns true when a code or token was obtained and the connection updated. It returns
        /// false only after the user declines a consent dialog, having already published an error
        /// and set IsExceptionOccured. Login runs on the thread pool; SharePointAuth gets null
        /// scopes, while other auth types get their scopes joined with spaces.
        /// </summary>
        private async Task<bool> CheckLoginAndConsentForSelectedConnection(OAuth2 oAuth2, bool isConsentRequired = false)
        {
            SKLogger.Log(null, "\n consent in CheckLoginAndConsentForSelectedConnection() method");
            SKPageResponse loginResponse = await Task.Run(() => oAuth2.Login(SelectedTeamConnection.DisplayableId, SelectedTeamConnection.Password, oAuth2 is SharePointAuth ? null : string.Join(" ", oAuth2.Scopes), isConsentRequired));
            string code;

            // A 302 Found means sign-in completed without a consent page. Any other status is
            // treated as a consent page to show the user, and the code then comes from
            // OAuth2.Consent.
            if (loginResponse.StatusCode != HttpStatusCode.Found)
            {
                ModalPopupResult consentDialogresult = await ShowConsent(oAuth2.AuthenticationModule == AuthenticationModule.SharePointMigrator ? "SharePoint" : "Teams", loginResponse);
                if (consentDialogresult.Result == MetroDialogResult.Ok)
                {
                    SetBusy(true);
                    code = OAuth2.Consent(loginResponse);
                }
                else
                {
                    EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { Exception = new Exception("The Cyrenex App requires permissions. Please review and Consent to perform the migrations."), ViewModelId = ParentViewModelId });
                    IsExceptionOccured = true;
                    return false;
                }
            }
            else
            {
                // The authorization code is read from the redirect's query, so a Location ending
                // in "?code=abc&state=x" gives "abc".
                Uri locationHeader = new Uri(loginResponse.Headers["Location"]);
                code = HttpUtility.ParseQueryString(locationHeader.Query).Get("code");
            }
            // Education connections are refreshed through a TeamsMigrator OAuth2V2 context and
            // then need an admin client-credentials token for Graph. If that token fails
            // validation or cannot be obtained, the admin sign-in and consent flow runs instead.
            if (oAuth2.AuthenticationModule == AuthenticationModule.EducationTeams)
            {
                MicrosoftConnection microsoftConnectionWithNewScopes = await new OAuth2V2(AuthenticationModule.TeamsMigrator).GetAuthContextAsync(new AuthorizeParameters { UserName = SelectedTeamConnection.DisplayableId, Password = SelectedTeamConnection.Password, TenantId = SelectedTeamConnection.TenantId }, MigrationConfig.MigrationModule);
                SelectedTeamConnection.UpdateConnection(microsoftConnectionWithNewScopes);
                try
                {
                    var token = EducationAuth.GetClientCredentialsToken(SelectedTeamConnection.TenantId, "https://graph.microsoft.com/.default");
                    bool isValid = EducationAuth.IsValidAdminToken(token);
                    if (!isValid)
                        throw new Exception("The access token scopes doesn't match with requested scopes"); //it will show consent screen
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");

                    SKPageResponse adminLoginResponse = EducationAuth.AdminLogin(SelectedTeamConnection.DisplayableId, SelectedTeamConnection.Password, SelectedTeamConnection.TenantId);
                    if (adminLoginResponse.StatusCode != HttpStatusCode.Found)
                    {
                        ModalPopupResult consentDialogresult = await ShowConsent("Education Teams", adminLoginResponse);
                        if (consentDialogresult.Result == MetroDialogResult.Ok)
                        {
                            SetBusy(true);
                            code = OAuth2.Consent(adminLoginResponse);
                        }
                        else
                        {
                            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { Exception = new Exception("The Cyrenex App requires permissions. Please review and Consent to perform the migrations."), ViewModelId = ParentViewModelId });
                            IsExceptionOccured = true;
                            return false;
                        }
                    }
                    var token = EducationAuth.GetClientCredentialsToken(SelectedTeamConnection.TenantId, "https://graph.microsoft.com/.default");
                }
            }
            else
            {
                SKLogger.Log(null, "\nAuthenticationModule -  TeamsMigrator  in CheckLoginAndConsentForSelectedConnection() method");
                // The connection is switched to SharePointMigrator only while UpdateConnection
                // exchanges a SharePoint code. The previous module is restored straight after, so
                // Teams settings are kept.
                AuthenticationModule authenticationModule = SelectedTeamConnection.AuthenticationModule;
                if (oAuth2.AuthenticationModule == AuthenticationModule.SharePointMigrator) //It's from SharePointAuth
                    SelectedTeamConnection.AuthenticationModule = AuthenticationModule.SharePointMigrator;
                await SelectedTeamConnection.UpdateConnection(code, MigrationConfig.MigrationModule);
                if (oAuth2.AuthenticationModule == AuthenticationModule.SharePointMigrator) //It's from SharePointAuth
                    SelectedTeamConnection.AuthenticationModule = authenticationModule;
                SKLogger.Log(null, "\n Connection changed to TeamsMigrator  in CheckLoginAndConsentForSelectedConnection() method");
            }
            return true;
        }

        /// <summary>
        /// The requested scopes are read from the consent page on a background thread. Busy is
        /// cleared before the modal opens, and callers turn it back on after Ok.
        /// </summary>
        private async Task<ModalPopupResult> ShowConsent(string appName, SKPageResponse loginResponse)
        {
            List<ADPermissionScope> scopes = await Task.Run(() => OAuth2.GetScopes(loginResponse));
            TeamsConsentDialogViewModel consentDialog = new TeamsConsentDialogViewModel(SelectedTeamConnection.DisplayableId, appName, scopes);
            SetBusy(false);
            IMetroDialogManager dialogManager = IoC.Get<IMetroDialogManager>();
            return await dialogManager.ShowModalPopup(consentDialog, this);
        }

        /// <summary>
        /// SearchText is assigned only when it is not already empty.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        /// <summary>
        /// A null selection leaves MigrationConfig unchanged. Otherwise the source or destination
        /// is replaced by a new Connection holding just this connection, with Basic credentials
        /// only when a password is stored. Choosing a source also hides the Previous button.
        /// </summary>
        private void FillMicrosoftConnection()
        {
            if (SelectedTeamConnection != null)
            {
                if (ExplorerPosition == ExplorerPosition.Source)
                {
                    MigrationConfig.SourceConnection =
                        new Connection
                        {
                            MicrosoftConnections = new List<MicrosoftConnection>() { SelectedTeamConnection },
                            AuthenticationType = SelectedTeamConnection.AuthenticationType
                        };
                    if (!String.IsNullOrEmpty(SelectedTeamConnection.Password))
                        MigrationConfig.SourceConnection.Credentials = new Basic { UserName = SelectedTeamConnection.DisplayableId, DecryptedPassword = SelectedTeamConnection.Password };
                    IsPreviousBtnVisible = Visibility.Collapsed;
                }
                else
                {
                    MigrationConfig.DestinationConnection =
                        new Connection
                        {
                            MicrosoftConnections = new List<MicrosoftConnection>() { SelectedTeamConnection },
                            AuthenticationType = SelectedTeamConnection.AuthenticationType
                        };
                    if (!String.IsNullOrEmpty(SelectedTeamConnection.Password))
                        MigrationConfig.DestinationConnection.Credentials = new Basic { UserName = SelectedTeamConnection.DisplayableId, DecryptedPassword = SelectedTeamConnection.Password };
                }
            }
        }

        /// <summary>
        /// Opens the same panel in Update mode, pre-filled for basic auth with the connection's
        /// user name and password, and closes the item's menu first.
        /// </summary>
        public void EditConnection(MicrosoftConnection connection)
        {
            connection.IsMenuButtonChecked = false;
            AddTeamConnectionViewModel = new AddTeamConnectionViewModel(_microsoftConnectionManager, EventAggregator, MigrationBaseFactory, MigrationConfig, ParentViewModelId, MicrosoftConnections.ToList(), ExplorerPosition == ExplorerPosition.Source, _dialogManager);
            AddTeamConnectionViewModel.AuthenticationType = AuthenticationType.BasicAuth;
            AddTeamConnectionViewModel.UserName = connection.DisplayableId;
            AddTeamConnectionViewModel.Password = connection.Password;
            AddTeamConnectionViewModel.SaveMode = ConnectionSaveMode.Update;
            AddTeamsConnectionVisibility = Visibility.Visible;
        }

        /// <summary>
        /// After the user confirms, the connection is deleted from the manager. The first
        /// master-list entry with the same DisplayableId (invariant comparison) and the shown
        /// instance are both removed, and HasItems is recomputed.
        /// </summary>
        public async void DeleteConnection(MicrosoftConnection connection)
        {
            connection.IsMenuButtonChecked = false;
            if (connection == null)
            {
                return;
            }

            MetroDialogResult result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
            if (result == MetroDialogResult.Ok)
            {
                _microsoftConnectionManager.DeleteMicrosoftConnection(connection);
                _allMicrosoftConnections.Remove(_allMicrosoftConnections.FirstOrDefault(_user => _user.DisplayableId.EqualInvariant(connection.DisplayableId)));
                MicrosoftConnections.Remove(connection);
                HasItems = MicrosoftConnections.Count > 0;
                // The refresh uses DestinationTeam, which Handle(RefreshConnectionMessage) in this
                // class ignores, so it never makes these screens reload.
                EventAggregator.PublishOnUIThread(new RefreshConnectionMessage { MigratorMenu = MigratorMenu.DestinationTeam }); ;
            }
        }

        /// <summary>
        /// Busy state is shown by the parent view, so the message carries ParentViewModelId to
        /// reach only that view.
        /// </summary>
        private void SetBusy(bool isBusy)
        {
            EventAggregator.PublishOnUIThread(new BusyMessage { ViewModelId = ParentViewModelId, IsBusy = isBusy });
        }

        public void Handle(CloseAddDialogMessage message)
        {
            if (message != null && message.ViewModelId == ParentViewModelId)
            {
                if (message.DialogType == typeof(AddTeamConnectionViewModel) && AddTeamConnectionViewModel != null)
                {
                    // Only a connection saved without error becomes the selection, which also
                    // resets this screen's values and updates MigrationConfig.
                    if (AddTeamConnectionViewModel.MicrosoftConnection != null && !AddTeamConnectionViewModel.HasError)
                    {
                        SelectedTeamConnection = AddTeamConnectionViewModel.MicrosoftConnection;
                        FillMicrosoftConnection();
                    }
                    // When the dialog was not just closed, the list is reloaded and the selection
                    // is set again because the bound collection was replaced. The screen then
                    // moves forward without the sign-in steps of NavigateToNextScreen, unless the
                    // account was saved without a sign-in (no consent yet): those steps sign it in.
                    if (!message.IsClose)
                    {
                        EventAggregator.PublishOnUIThread(new RefreshConnectionMessage { MigratorMenu = MigratorMenu.DestinationTeam });
                        LoadConnections();
                        SelectedTeamConnection = AddTeamConnectionViewModel.MicrosoftConnection ?? SelectedTeamConnection;
                        if (string.IsNullOrEmpty(SelectedTeamConnection?.PrivateAccessToken))
                            NavigateToNextScreen();
                        else
                            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
                    }
                    // Runs for both a plain close and a save, so the next add or edit always
                    // builds a new view model.
                    AddTeamConnectionViewModel = null;
                    AddTeamsConnectionVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Every other menu value triggers a full reload, including a reset of the search text, but
        /// DestinationTeam refreshes are skipped.
        /// </summary>
        public void Handle(RefreshConnectionMessage message)
        {
            if (message.MigratorMenu != MigratorMenu.DestinationTeam)
            {
                LoadConnections();
            }
        }
    }
}

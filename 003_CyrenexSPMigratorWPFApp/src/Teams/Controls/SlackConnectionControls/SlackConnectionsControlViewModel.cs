/*
 * Drives a screen that lists stored Slack connections, filters them as the user types, adds new
 * ones through a browser sign-in and removes them after confirmation. LoadConnections fills a
 * master list and a visible bound collection from the connection manager. Searching rebuilds the
 * visible collection from the master list, and adding or deleting updates both. LoadSourceExplorer
 * runs the sign-in: it opens the browser, waits on a local HTTP listener for the redirect, checks
 * the returned state, then calls PerformCodeExchange to turn the code into a connection.
 * Navigation, busy state and screen resets are published as messages through the event aggregator,
 * tagged with the parent view model id.
 */
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsSPResourceExplorer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using SP = Cyrenex.SharePoint.Client;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls
{
    public class SlackConnectionsControlViewModel : BaseWidgetScreen
    {

        private readonly ISlackConnectionManager _slackConnectionManager;
        /// <summary>
        /// Master copy of the loaded connections, ordered by Id. Searches filter from it, so
        /// clearing the search restores every entry, while SlackConnections holds only the
        /// currently visible subset.
        /// </summary>
        private List<SlackConnection> _allSlackConnections;
        /// <summary>
        /// Set on the first SearchTextChanged call so the Elapsed handler is attached only once;
        /// without it each keystroke would add another handler and run the search several times per
        /// tick.
        /// </summary>
        private bool _isFirstTimeSearched=false;
        private bool _isFetchingDataStarted;
        private string busyContent;

        public string BusyContent
        {
            get { return busyContent; }
            set { busyContent = value; NotifyOfPropertyChange(() => BusyContent); }
        }

        /// <summary>
        /// Debounce timer for the search box, created in the constructor with a 650 ms interval and
        /// started only by SearchTextChanged.
        /// </summary>
        private Timer delayTimer;
        private string errorMsg;

        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; NotifyOfPropertyChange(() => ErrorMsg); }
        }
        private bool isFetchingData;

        public bool IsFetchingData
        {
            get { return isFetchingData; }
            set { isFetchingData = value; NotifyOfPropertyChange(() => IsFetchingData); }
        }
        private bool _isLoading { get; set; } = false;

        private BindableCollection<SlackConnection> slackConnections;

        public BindableCollection<SlackConnection> SlackConnections
        {
            get { return slackConnections; }
            set { slackConnections = value; NotifyOfPropertyChange(() => SlackConnections); }
        }
        private TeamsSPResourceExplorerViewModel teamsSPResourceExplorerViewModel;

        public TeamsSPResourceExplorerViewModel TeamsSPResourceExplorerViewModel
        {
            get { return teamsSPResourceExplorerViewModel; }
            set { teamsSPResourceExplorerViewModel = value; NotifyOfPropertyChange(() => TeamsSPResourceExplorerViewModel); }
        }
        private SlackConnection selectedSlackConnection;
        private Visibility browserExplorerVisibility;

        public SlackConnection SelectedSlackConnection
        {
            get { return selectedSlackConnection; }
            set
            {
                // Every assignment, including null or the same value, publishes a
                // ResetTeamValuesMessage carrying the number one below NextScreenNumber
                // (NextScreenNumber 3 gives CurrentScreenNumber 2) and the parent view model id.
                selectedSlackConnection = value;
                //Callmessage alltabs and reset
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage
                {
                    CurrentScreenNumber = NextScreenNumber - 1,
                    ViewModelId = ParentViewModelId 
                });
                NotifyOfPropertyChange(() => SelectedSlackConnection);
            }
        }
        public Visibility BrowserExplorerVisibility
        {
            get { return browserExplorerVisibility; }
            set { browserExplorerVisibility = value; NotifyOfPropertyChange(() => BrowserExplorerVisibility); }
        }

        public IMetroDialogManager _dialogManager { get; }

        #region Initialization

        /// <summary>
        /// nextScreenNumber is the screen that NavigateToNextScreen opens. The connection manager
        /// is resolved from the Caliburn IoC container rather than passed in, so it must be
        /// registered before this view model is built. The explorer area starts collapsed.
        /// </summary>
        public SlackConnectionsControlViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, 
            IMetroDialogManager metroDialogManager, Guid parentId, int nextScreenNumber)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber= nextScreenNumber;
            _dialogManager = metroDialogManager;
            //File search: Config timer
            delayTimer = new Timer(650);

            _slackConnectionManager = IoC.Get<ISlackConnectionManager>();
            BrowserExplorerVisibility = Visibility.Collapsed;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Rebuilds both lists from storage: busy is raised, both collections are replaced with the
        /// stored connections sorted by Id, HasItems follows the count, and any search text is
        /// cleared. A failure is logged and leaves whatever was filled so far; busy is lowered in
        /// every case.
        /// </summary>
        public void LoadConnections()
        {


            try
            {
                //Set Busy
                SetBusy(true);
                
                // Init values
                SlackConnections = new BindableCollection<SlackConnection>();
                // Get the list of connections
                var slackConnections = _slackConnectionManager.GetAllSlackConnections();
                _allSlackConnections = new List<SlackConnection>();
                _allSlackConnections.AddRange(slackConnections.OrderBy(s => s.Id));
                SlackConnections.AddRange(slackConnections.OrderBy(s => s.Id));
                HasItems = SlackConnections.Count > 0;
                ClearSearchText();

            }
            catch (Exception exc)
            {
                //Log Exception
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exc, "");
            }
            finally
            {
                //Set Busy
                SetBusy(false);
            }
        }

        /// <summary>
        /// Runs the Slack browser sign-in. It is async void, so callers cannot await it; exceptions
        /// are caught here, logged and shown through ErrorMsg. The finally block clears
        /// IsFetchingData after the early returns and also after PerformCodeExchange, which runs
        /// inside the try.
        /// </summary>
        public async void LoadSourceExplorer()
        {
            try
            {
                #region Authorise with OAuth 2.0 PKCE
                BusyContent = "Please complete your Slack authentication process by signing in the default browser";
                IsFetchingData = true;
                HasErrors = false;
                BrowserExplorerVisibility = Visibility.Collapsed;

                // GENERATE VALUES
                SlacksConfig.RedirectURI = SKHelper.UrlCombine(SlacksConfig.GetRedirectURI(), GetRandomNumber()) + "/";
                // The verifier and state are fresh random values for each attempt. The redirect
                // URI set just above gets a random numeric segment plus a trailing slash, which
                // HttpListener requires for its prefixes.
                SlacksConfig.CodeVerifier = SlacksConfig.RandomDataBase64url(32);
                SlacksConfig.State = SlacksConfig.RandomDataBase64url(32);

                SlacksConfig.CodeChallenge = SlacksConfig.Base64urlencodeNoPadding(SlacksConfig.Sha256(SlacksConfig.CodeVerifier));

                // Creates an HttpListener to listen for requests on that redirect URI.
                //If you need to know whether the listener can be supported across all versions of Windows, call the HttpListener.IsSupported static property.
                var http = new HttpListener();
                // The listener must be started on the exact redirect URI before the browser is
                // opened, or the redirect back from Slack would arrive with nothing listening.
                http.Prefixes.Add(SlacksConfig.RedirectURI);
                http.Start();

                // Creates the OAuth 2.0 authorization request.
                string authorizationRequest = string.Format(SlacksConfig.AuthorizeUrl + "?user_scope={2}&client_id={0}&redirect_uri={1}&state={3}",
                    SlacksConfig.ClientId,
                    SlacksConfig.RedirectURI, SlacksConfig.UserScope,
                    Uri.EscapeDataString(SlacksConfig.State));

                // start authorization request and get web response as Context
                Process.Start(authorizationRequest);
                // Waits for a single request, the browser's redirect back from Slack; the main
                // window is activated afterwards to bring focus back to the app.
                var context = await http.GetContextAsync();

                // Brings the main window to focus
                System.Windows.Application.Current.MainWindow.Activate();


                // Sends an HTTP response to the browser.
                var response = context.Response;
                // The page tells the user to return to the app and refreshes to an external page
                // after 10 seconds.
                string responseString = string.Format("<html><head><meta http-equiv='refresh' content='10;url=https://google.com'></head><body>Please return to the app.</body></html>");
                byte[] buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                var responseOutput = response.OutputStream;
                // The response is written without being awaited; the continuation closes the
                // output stream and stops the listener once the write finishes, so the listener
                // serves only this one request.
                Task responseTask = responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
                {
                    responseOutput.Close();
                    http.Stop();
                });

                // Checks for errors returned from OAuth Authorisation.
                if (context.Request.QueryString.Get("error") != null)
                {
                    // Each failed check sets HasErrors and ErrorMsg, publishes a reset and
                    // returns, so no code exchange takes place.
                    HasErrors = true;
                    ErrorMsg = string.Format("OAuth authorization error: {0}.", context.Request.QueryString.Get("error"));
                    PublishErrorMsg(ErrorMsg);
                    return;

                }
                // Checks for no code returned from authorization code
                if (context.Request.QueryString.Get("code") == null || context.Request.QueryString.Get("state") == null)
                {
                    HasErrors = true;
                    ErrorMsg = string.Format("Malformed authorization response. {0}", context.Request.QueryString);
                    PublishErrorMsg(ErrorMsg);
                    return;
                }

                // Checks that the returned state matches the one sent with the request
                string incoming_state = context.Request.QueryString.Get("state");
                // Ordinal comparison with the state sent in the request; a redirect whose state
                // differs is rejected before its code is used.
                if (!string.Equals(incoming_state, SlacksConfig.State, StringComparison.Ordinal))
                {
                    HasErrors = true;
                    ErrorMsg = string.Format("Received request with invalid state ({0})", incoming_state);
                    PublishErrorMsg(ErrorMsg);
                    return;
                }

                // All good proceed with authentication
                SlacksConfig.OAuthCode = context.Request.QueryString.Get("code");

                // Start token request
                PerformCodeExchange();

                #endregion

            }
            catch (Exception exc)
            {
                _isFetchingDataStarted = false;
                //Log Exception
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exc, "");
                HasErrors = true;
                ErrorMsg = exc.Message;
                PublishErrorMsg(ErrorMsg);
            }
            finally
            {
                IsFetchingData = false;
                BusyContent = "Please wait...";
            }
        }

        /// <summary>
        /// Publishes the same reset message as the SelectedSlackConnection setter, on the UI
        /// thread.
        /// </summary>
        private void PublishErrorMsg(string error)
        {
           
            EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage
            {
                CurrentScreenNumber = NextScreenNumber - 1,
                ViewModelId = ParentViewModelId
            });
        }

        /// <summary>
        /// Returns a non-negative integer as text. It is used as a path segment so each sign-in
        /// attempt listens on a different redirect URI.
        /// </summary>
        private string GetRandomNumber()
        {
            Random random = new Random();
            return random.Next().ToString();
        }
        #endregion







        /// <summary>
        /// On Enter key down move to the next view
        /// </summary>
        /// <param name="e"></param>
        public void OnEnterKeyDown(EventArgs e)
        {
            KeyEventArgs keyEventArgs = e as KeyEventArgs;
            // Only Return is acted on; marking it Handled keeps the key from going on to other
            // handlers.
            if (keyEventArgs.Key == Key.Return)
            {
                keyEventArgs.Handled = true;
                NavigateToNextScreen();
            }
        }

        /// <summary>
        /// Nagigate to the next Screen if SlackConnection is not empty
        /// </summary>
        public void NavigateToNextScreen()
        {
            // With no selection nothing is published, so the user stays on this screen.
            if (SelectedSlackConnection != null)
                EventAggregator.PublishOnCurrentThread(new NavigationMessage
                {
                    ScreenNumber = NextScreenNumber,
                    ViewModelId= ParentViewModelId
                });
        }

        /// <summary>
        /// Exchange the OAuth 2 Code with The OAuth 2.0 token endpoint to exchange authorization code for access token and validate if access is allowed
        /// </summary>
        public void PerformCodeExchange()
        {
            try
            {
                // builds the  request
                BusyContent = "Please wait...";
                IsFetchingData = true;
                // The form body carries the authorization code, the same redirect URI used for the
                // sign-in, and the client id and secret. SlackClient receives it and returns a
                // connection or null.
                string tokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&client_secret={3}",
                SlacksConfig.OAuthCode,
                SlacksConfig.RedirectURI,
                SlacksConfig.ClientId, SlacksConfig.ClientSecret
                );

                using (var slackClient = new SlackClient())
                {
                    var connection=slackClient.IntializeConnection(tokenRequestBody);
                    if (connection!= null)
                    {
                        connection.ConnectedDate=DateTime.Now;
                        // A connection whose Id is already in the visible collection is neither
                        // added nor saved again. A new one is shown, saved through the manager,
                        // and added to the master list if that list has been loaded.
                        var existingConnection = SlackConnections.FirstOrDefault(s => s.Id == connection.Id);
                        if(existingConnection==null)
                        {
                            SlackConnections.Add(connection);
                            _slackConnectionManager.SaveSlackConnection(connection);
                            _allSlackConnections?.Add(connection);
                        }
                    }
                    // Reached whenever the client call returns without throwing, including when it
                    // returned null.
                    BrowserExplorerVisibility = Visibility.Visible;
                }
            }
            catch (Exception exc)
            {
                //Log Exception
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exc, "");
                HasErrors = true;
                ErrorMsg = exc.Message;
                PublishErrorMsg(ErrorMsg);
            }
            finally
            {
                // HasItems is refreshed from the visible collection's count even after a failure.
                HasItems = SlackConnections.Count > 0;
            }
        }

        /// <summary>
        /// Replaces the visible collection with the master entries whose workspace name or admin
        /// email contains the search text, ignoring case; for example, text "sales" keeps a
        /// workspace named "Sales Team". Empty text restores all entries. The timer is stopped
        /// first so that a pending tick does not run the search again.
        /// </summary>
        public void SearchResources()
        {
            delayTimer.Enabled = false;
            
            //Filter out the Sessions
            if (!string.IsNullOrEmpty(SearchText))
            {
                SlackConnections = new BindableCollection<SlackConnection>(_allSlackConnections.Where(c =>
                (!(string.IsNullOrEmpty(c.WorkSpace.Name)) && c.WorkSpace.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrEmpty(c.AdminUser.Profile.Email) && c.AdminUser.Profile.Email.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))
                    );
            }
            else
                SlackConnections = new BindableCollection<SlackConnection>(_allSlackConnections);

            HasItems = SlackConnections.Count > 0;
        }

        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }


            // Debounce: the first change starts the timer, and a later change while it runs
            // restarts the 650 ms count by toggling Enabled, so the search runs only after typing
            // pauses. For example, keys at 0, 300 and 500 ms lead to a single search at about 1150
            // ms.
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                // AutoReset false makes the restarted timer fire once.
                delayTimer.AutoReset = false;
                //Set back to zero
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer so it fires once per pause before the search runs.
            delayTimer.Enabled = false;
            SearchResources();
        }
        /// <summary>
        /// Delete Slack Connection
        /// </summary>
        /// <param name="slackConnection"></param>
        public async void DeleteConnection(SlackConnection slackConnection)
        {
            // A null argument returns without showing a prompt.
            if (slackConnection == null)
                return;

            // The menu flag is cleared before the confirmation dialog is awaited.
            slackConnection.IsMenuButtonChecked = false;

            var result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);

            // Only an Ok result deletes. The connection is removed from storage, from the master
            // list by matching Id, and from the visible collection by reference.
            if (result == MetroDialogResult.Ok)
            {
                //Remove from Storage
                _slackConnectionManager.DeleteSlackConnection(slackConnection);

                //Remove from model
                _allSlackConnections.Remove(_allSlackConnections.FirstOrDefault(_user => _user.Id.EqualInvariant(slackConnection.Id)));
                SlackConnections.Remove(slackConnection);
                HasItems = SlackConnections.Count > 0;
            }
        }

        /// <summary>
        /// Busy state is published as a message for the parent view model id rather than held in
        /// this class.
        /// </summary>
        private void SetBusy(bool isBusy)
        {
            //Set Busy
            EventAggregator.PublishOnUIThread(new BusyMessage
            {
                ViewModelId = ParentViewModelId,
                IsBusy = isBusy
            });
        }

        public void ClearSearchText()
        {
            // Only non-empty text is cleared, so SearchText is not set when nothing would change.
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }
    }
}

/*
 * Drives a browser sign-in to a SharePoint site and reports the result to the add-connection view
 * model through the event aggregator. The constructor deletes the site's stored cookies, and
 * WebView2Loaded then sets up WebView2 and points LoginUrl at the site. Navigation handlers
 * capture the site's cookies. With access-token auth, a FedAuth cookie triggers a SharePoint
 * Online check and a switch to the Microsoft authorize URL. The code returned on the redirect URI
 * is exchanged for a MicrosoftConnection. CloseBrowserWindow then publishes the cookies,
 * connection, error and corrected site URL.
 */
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using Cyrenex.SharePoint.Client;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class BrowserLoginDialogViewModel : DialogBase
    {
        /// <summary>
        /// Backing field, read directly when the consent retry rebuilds the authorize URL.
        /// </summary>
        private string loginUrl;
        /// <summary>
        /// Stays null until the authorization code is exchanged. While it is null, a FedAuth cookie
        /// can still start the OAuth stage.
        /// </summary>
        private MicrosoftConnection _microsoftConnection = null;
        private string _currentUserEmail;
        /// <summary>
        /// CloseBrowserWindow publishes only while this is true, so each closing path sets IsLoaded
        /// first.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Set once the FedAuth stage starts. From then on the handlers stop replacing
        /// CookieCollection, so cookies fetched on the Microsoft pages never overwrite the site's
        /// cookies.
        /// </summary>
        private bool isCookiesLoaded = false;
        private Guid AddConnectionVmId { get; set; }
        /// <summary>
        /// Starts as the constructor's URL and is replaced by the corrected URL in
        /// IsSharePointOnline. The final message reports this value.
        /// </summary>
        private string _siteUrl { get; set; }
        private bool _isAccessTokenAuth;
        /// <summary>
        /// Exception message from a failed sign-in stage, sent along when the window closes.
        /// </summary>
        private string _errorMsg;

        /// <summary>
        /// Source is derived from this value, and a Source change is raised only when the new value
        /// yields a Uri.
        /// </summary>
        public string LoginUrl
        {
            get
            {
                return this.loginUrl;
            }
            set
            {
                this.loginUrl = value;
                NotifyOfPropertyChange(() => LoginUrl);
                if (Source != null)
                    NotifyOfPropertyChange(() => Source);
            }
        }

        /// <summary>
        /// Returns a Uri only for absolute http or https addresses. For example, "about:blank" is
        /// absolute but has the scheme "about", so Source is null.
        /// </summary>
        public Uri Source
        {
            get
            {
                var source = !string.IsNullOrEmpty(this.LoginUrl) && Uri.TryCreate(this.LoginUrl, UriKind.Absolute, out Uri uriResult) &&
                        (uriResult.Scheme == Uri.UriSchemeHttps || uriResult.Scheme == Uri.UriSchemeHttp) ? new Uri(this.LoginUrl) : null;
                                
                return source;
            }
        }

        /// <summary>
        /// Cookies captured from the browser for the site. They are used for cookie-as-is calls to
        /// the site and published on close.
        /// </summary>
        private CookieCollection CookieCollection { get; set; }

        public bool IsLoaded
        {
            get
            {
                return this.isLoaded;
            }
            set
            {
                this.isLoaded = value;
                NotifyOfPropertyChange(() => IsLoaded);
            }
        }

        public ConnectionPosition ConnectionPosition { get; set; }

        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }
        public WebView2 WebView2 { get; set; }

        public bool IsCookiesCleared { get; set; }
        /// <summary>
        /// Makes WebView2Loaded set up the environment and the first LoginUrl only once.
        /// </summary>
        public bool EnusureWebView { get; set; }

        public BrowserLoginDialogViewModel(string siteUrl, Guid addConnectionVmId, IEventAggregator eventAggregator, CyrenexBaseConfig migrationConfig, bool isAccessTokenAuth)
        {
            // CyrenexBaseConfig must be set before the cookie deletion below, because that step
            // logs failures through its Logger. siteUrl must be absolute: new Uri throws here,
            // outside any try.
            CyrenexBaseConfig = migrationConfig;
            AddConnectionVmId = addConnectionVmId;
            EventAggregator = eventAggregator;
            // Failures here are only logged, so a cookie problem does not stop the dialog from
            // opening.
            DeleteCookieAndCloseDialog(new Uri(siteUrl));
            PopupTitle = Constant.BrowserAuthTitle;
            _siteUrl = siteUrl;
            _isAccessTokenAuth = isAccessTokenAuth;
            // Stays true until the finally block of a load handler clears it.
            IsBusy = true;
        }

        public async void WebView2Loaded(object sender, EventArgs e)
        {
            try
            {
                if (!EnusureWebView)
                {
                    // LoginUrl is assigned only after setup completes. If setup throws, the catch
                    // logs the error and EnusureWebView stays false, so a later Loaded event tries
                    // again.
                    var success = await WebView2Helper.CreateAndEnsureWebView2Environment(sender as WebView2, CyrenexBaseConfig.Logger);
                    LoginUrl = _siteUrl;
                    EnusureWebView = true;
                }               
            }
            catch (Exception ex)
            {
                CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        private void DeleteCookieAndCloseDialog(Uri url)
        {
            try
            {
                CookieHelper.DeleteCookies(url);
            }
            catch (Exception ex)
            {
                CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Uses the captured cookies as-is to ask the site for its correct URL and stores that URL
        /// in _siteUrl. An SPClient built on the corrected URL then says whether the site is
        /// SharePoint Online.
        /// </summary>
        private bool IsSharePointOnline()
        {
            // Unescaping first turns, for example, "sites/a%20b" into "sites/a b" before trimming.
            string unescapedSiteUrl = Uri.UnescapeDataString(_siteUrl);
            unescapedSiteUrl = SKHelper.TrimSiteURL(unescapedSiteUrl);
            Connection connection = new Connection()
            {
                Cookies = CookieCollection.ToList(),
                SiteUrl = unescapedSiteUrl,
                AuthenticationType = AuthenticationType.CookieAsIs
            };
            using (SKWebService sKWebService = new SKWebService(connection, unescapedSiteUrl, CyrenexBaseConfig))
            {
                _siteUrl = sKWebService.GetCorrectSiteUrl(connection, unescapedSiteUrl);
                // The connection is updated so that the SPClient below targets the corrected site.
                connection.SiteUrl = _siteUrl;
            }
            using (var client = new SPClient(connection, _siteUrl, CyrenexBaseConfig))
            {
                return client.IsSharePointOnline();
            }
        }

        /// <summary>
        /// Resets IsLoaded, so CloseBrowserWindow ignores requests until the next page finishes
        /// loading.
        /// </summary>
        public void Navigating()
        {
            IsLoaded = false;
        }

        /// <summary>
        /// Handles a finished navigation in two stages. First, a site FedAuth cookie starts the
        /// OAuth sign-in. Second, the redirect URI carrying a code completes it. Loads matching
        /// neither stage only mark the page loaded.
        /// </summary>
        public async void LoadCompleted(NavigationEventArgs args)
        {
            try
            {
                // FedAuth shows that the site sign-in succeeded. The null connection and
                // !isCookiesLoaded limit this stage to one run per dialog.
                if (CookieCollection != null && CookieCollection.ToList().Any(s => s.Name.Contains("fedauth", StringComparison.InvariantCultureIgnoreCase)) && _isAccessTokenAuth && _microsoftConnection == null && !isCookiesLoaded)
                {
                    isCookiesLoaded = true;
                    if (IsSharePointOnline())
                    {
                        // The site user's email is fetched once and reused as login_hint, so the
                        // Microsoft page is steered to the same account.
                        _currentUserEmail = _currentUserEmail ?? GetLogInHint();
                        // Replaces the site address with the authorize URL for Graph's .default
                        // scope. On-premises sites skip this stage and close with cookies only.
                        LoginUrl = string.Format(new OAuth2V2(AuthenticationModule.ClientCredentials).GetAuthorizeUrl("common/oauth2", "https://graph.microsoft.com/.default")) + "&login_hint=" + _currentUserEmail;
                    }
                    else
                        CloseBrowserWindow();
                }
                else if (_isAccessTokenAuth && args.Uri != null && Uri.UnescapeDataString(args.Uri.AbsoluteUri.ToLower()).StartsWith(IdentitySettings.NativeClientRedirectUri.ToLower()))
                {
                    // The URL is lowercased and unescaped before comparison, so an encoded
                    // redirect still matches. An error parameter becomes an exception, which the
                    // catch reports on close.
                    string error = HttpUtility.ParseQueryString(args.Uri.Query).Get("error");
                    if (error != null)
                    {
                        throw new Exception($"Error: {error}; Description: {HttpUtility.ParseQueryString(args.Uri.Query).Get("error_description")}");
                    }

                    string code = HttpUtility.ParseQueryString(args.Uri.Query).Get("code");

                    // 4.2.2 Second trip to authentication: get access and refresh tokens
                    SharePointAuth sharePointAuth = new SharePointAuth(MigrationConfig?.MigrationModule);
                    var authParameters = new AuthorizeParameters
                    {
                        Code = code,
                        Resource = "https://graph.microsoft.com"
                    };
                    // Exchanges the authorization code for the access and refresh tokens held by
                    // the connection.
                    _microsoftConnection = await sharePointAuth.GetAuthContextAsync(authParameters);

                    _microsoftConnection.DisplayableId = _currentUserEmail ?? GetLogInHint();
                    // Both scope lists are reduced with GetLastSplitValue("/") before Except, so
                    // the requested scopes and the granted scopes are compared in the same form.
                    var authscopes = sharePointAuth.Scopes.Select(s => s.GetLastSplitValue("/"));
                    var TokenRequestScopes = _microsoftConnection.Scopes.Select(s => s.GetLastSplitValue("/"));
                    var misingScopes = authscopes?.Except(TokenRequestScopes);
                    // If any requested scope is missing, the authorize URL is reloaded with
                    // prompt=consent and the user's login_hint so the user can grant it. The
                    // dialog stays open.
                    if (misingScopes == null || misingScopes.Count() != 0)
                    {
                        var LoginUrlstring = SKHelper.UpdateQueryParameter(loginUrl, "login_hint", _microsoftConnection.DisplayableId);
                        LoginUrl = SKHelper.UpdateQueryParameter(LoginUrlstring, "prompt", "consent");
                        IsLoaded = true;
                        return;
                    }
                    IsLoaded = true;
                    CloseBrowserWindow();
                }
                // Marks the page loaded after every path that does not return, so close requests
                // from the view work from here on.
                IsLoaded = true;
            }
            catch (Exception ex)
            {
                // IsLoaded is set before closing, because otherwise CloseBrowserWindow would drop
                // the error.
                IsLoaded = true;
                _errorMsg = ex.GetExceptionMessage();
                CloseBrowserWindow();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the site, with the captured cookies, for the current user and returns that user's
        /// email as the login hint.
        /// </summary>
        private string GetLogInHint()
        {
            Connection connection = new Connection()
            {
                Cookies = CookieCollection.ToList(),
                SiteUrl = _siteUrl
            };
            using (var client = new SPClient(connection, _siteUrl, CyrenexBaseConfig))
            {
                var currentUser = client.GetCurrentUser();
                return currentUser.Email;
            }
        }

        public void Navigated(NavigationEventArgs args)
        {
            try
            {
                if (args.Uri != null && Uri.UnescapeDataString(args.Uri.AbsoluteUri.ToLower()).Contains(Uri.UnescapeDataString(LoginUrl.TrimEnd('/').ToLower())))
                {
                    var cookieContainer = CookieHelper.GetUriCookieContainer(args.Uri);
                    if (cookieContainer != null)
                    {
                        // Once the OAuth stage has begun, the captured site cookies are kept.
                        if (!isCookiesLoaded)
                            CookieCollection = cookieContainer.GetCookies(args.Uri);
                    }
                }
            }
            catch (Exception ex)
            {
                CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// WebView2 version of LoadCompleted. It refreshes cookies for the current LoginUrl and
        /// then runs the same two stages, reading the redirect from WebView2.Source.
        /// </summary>
        public async void WebView2_NavigationCompleted(object obj, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                WebView2 = obj as WebView2;

                if (!isCookiesLoaded)
                {
                    CookieCollection CCollection = await ConnectionHelper.FetchCookiesFromWebView2(WebView2, SKHelper.TrimSiteURL(LoginUrl), CyrenexBaseConfig.Logger);
                    // A null fetch keeps the previous collection instead of losing the captured
                    // cookies.
                    CookieCollection = CCollection != null ? CCollection : CookieCollection;
                }
                // Without access-token auth, no OAuth stage runs, and the captured cookies alone
                // are what gets published on close.
                if (_isAccessTokenAuth)
                {
                    if (CookieCollection != null && CookieCollection.ToList().Any(s => s.Name.Contains("fedauth", StringComparison.InvariantCultureIgnoreCase)) && _microsoftConnection == null && !isCookiesLoaded)
                    {
                        isCookiesLoaded = true;
                        if (IsSharePointOnline())
                        {
                            _currentUserEmail = _currentUserEmail ?? GetLogInHint();
                            LoginUrl = string.Format(new OAuth2V2(AuthenticationModule.ClientCredentials).GetAuthorizeUrl("common/oauth2", "https://graph.microsoft.com/.default")) + "&login_hint=" + _currentUserEmail;
                        }
                        else
                            CloseBrowserWindow();
                    }
                    else if (WebView2.Source != null && Uri.UnescapeDataString(WebView2.Source.AbsoluteUri.ToLower()).StartsWith(IdentitySettings.NativeClientRedirectUri.ToLower()))
                    {
                        string error = HttpUtility.ParseQueryString(WebView2.Source.Query).Get("error");
                        if (error != null)
                        {
                            throw new Exception($"Error: {error}; Description: {HttpUtility.ParseQueryString(WebView2.Source.Query).Get("error_description")}");
                        }

                        string code = HttpUtility.ParseQueryString(WebView2.Source.Query).Get("code");

                        // 4.2.2 Second trip to authentication: get access and refresh tokens
                        SharePointAuth sharePointAuth = new SharePointAuth(MigrationConfig?.MigrationModule);
                        var authParameters = new AuthorizeParameters
                        {
                            Code = code,
                            Resource = "https://graph.microsoft.com"
                        };
                        _microsoftConnection = await sharePointAuth.GetAuthContextAsync(authParameters);

                        _microsoftConnection.DisplayableId = _currentUserEmail ?? GetLogInHint();
                        var authscopes = sharePointAuth.Scopes.Select(s => s.GetLastSplitValue("/"));
                        var TokenRequestScopes = _microsoftConnection.Scopes.Select(s => s.GetLastSplitValue("/"));
                        var misingScopes = authscopes?.Except(TokenRequestScopes);
                        if (misingScopes == null || misingScopes.Count() != 0)
                        {
                            var LoginUrlstring = SKHelper.UpdateQueryParameter(loginUrl, "login_hint", _microsoftConnection.DisplayableId);
                            LoginUrl = SKHelper.UpdateQueryParameter(LoginUrlstring, "prompt", "consent");
                            IsLoaded = true;
                            return;
                        }
                        IsLoaded = true;
                        CloseBrowserWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                IsLoaded = true;
                _errorMsg = ex.GetExceptionMessage();
                CloseBrowserWindow();
            }
            finally
            {
                // Runs even after the consent retry returns early, so the view is always marked
                // loaded and no longer busy.
                IsLoaded = true;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends the WebView2 cookies of the current page to CookieCollection. This happens only
        /// when the page is on the login site or matches IsLoginUrlContainsNavSPAdminURL, and only
        /// before the OAuth stage starts.
        /// </summary>
        private async Task FetchAndFillCookies()
        {
            try
            {
                if (!string.IsNullOrEmpty(WebView2.Source?.AbsoluteUri) && !string.IsNullOrEmpty(LoginUrl))
                {
                    string navigatedURL = Uri.UnescapeDataString(WebView2.Source.AbsoluteUri.ToLower());
                    string loginURL = Uri.UnescapeDataString(LoginUrl.ToLower());
                    if (navigatedURL.Contains(loginURL.TrimEnd('/')) || SKHelper.IsLoginUrlContainsNavSPAdminURL(navigatedURL, loginURL))
                    {
                        var cookies = await WebView2.CoreWebView2.CookieManager.GetCookiesAsync(WebView2.Source.ToString());
                        if (cookies != null)
                        {
                            if (!isCookiesLoaded)
                            {
                                if (CookieCollection == null)
                                    CookieCollection = new CookieCollection();
                                foreach (CoreWebView2Cookie item in cookies)
                                {
                                    Cookie netcookie = item.ToSystemNetCookie();
                                    // Path "/" makes each cookie apply to every path on its host,
                                    // not only to the page it came from.
                                    netcookie.Path = "/";
                                    CookieCollection.Add(netcookie);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Deletes all browser cookies, blanks the page and publishes a CookieSenderMessage built
        /// with the flag true to the add-connection view model.
        /// </summary>
        public void ClearCookies()
        {
            try
            {
                // If WebView2 was never captured, the deletion is skipped and the rest still runs.
                WebView2?.CoreWebView2.CookieManager.DeleteAllCookies();
                IsLoaded = true;
                LoginUrl = "about:blank";
                IsCookiesCleared = true;
                EventAggregator.PublishOnUIThread(new CookieSenderMessage(AddConnectionVmId, true));
            }
            catch (Exception ex)
            {
                CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Publishes the result only while a page is loaded. A close requested mid-navigation does
        /// nothing.
        /// </summary>
        public void CloseBrowserWindow()
        {
            if (IsLoaded)
            {
                LoginUrl = "about:blank";
                // The connection is still null for on-premises sites and for failed sign-ins, and
                // ErrorMsg tells these two cases apart.
                EventAggregator.PublishOnUIThread(new CookieSenderMessage(AddConnectionVmId, CookieCollection, _microsoftConnection) { ErrorMsg = _errorMsg, SiteUrl = _siteUrl });
            }
        }
        
    }
}

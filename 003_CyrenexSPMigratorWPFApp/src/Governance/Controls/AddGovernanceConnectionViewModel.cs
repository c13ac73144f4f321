using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// The add-connection area of the governance screens: a SharePoint Online site collection (or
    /// tenant) address and how to sign in. Save checks the site answers, keeps the connection and
    /// tells the pickers (AutoConnectMessage to parentId); the area then closes (CloseDialogMessage).
    /// With browser sign-in, Save first opens the browser sign-in at the site; the connection is
    /// saved with the cookies it sends back (CookieSenderMessage to this form's id).
    /// </summary>
    public class AddGovernanceConnectionViewModel : BaseScreen, IDataErrorInfo, IHandle<CookieSenderMessage>
    {
        private readonly AddConnectionValidator _validator = new AddConnectionValidator();
        private readonly IMetroDialogManager _dialogManager;
        private readonly IConnectionManager _connectionManager;
        private readonly IGovernanceBaseFactory _governanceBaseFactory;
        private readonly Guid _parentId;
        private bool _isDirty;
        private string _searchText;
        private string _searchUserName;
        private string _password;
        private string _errorMessage;
        private AuthenticationType _authenticationType = AuthenticationType.CredentialsManager;
        private BrowserLoginDialogViewModel _browserLoginDialogViewModel;

        public AddGovernanceConnectionViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager,
            IConnectionManager connectionManager, IGovernanceBaseFactory governanceBaseFactory, Guid parentId)
            : base(eventAggregator)
        {
            _dialogManager = dialogManager;
            _connectionManager = connectionManager;
            _governanceBaseFactory = governanceBaseFactory;
            _parentId = parentId;
            EventAggregator?.Subscribe(this);
        }

        /// <summary>The browser sign-in at the site, open while the user signs in.</summary>
        public BrowserLoginDialogViewModel BrowserLoginDialogViewModel
        {
            get => _browserLoginDialogViewModel;
            set { _browserLoginDialogViewModel = value; NotifyOfPropertyChange(() => BrowserLoginDialogViewModel); }
        }

        /// <summary>The site address typed in the address box.</summary>
        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; NotifyOfPropertyChange(() => SearchText); NotifyOfPropertyChange(() => SiteUrl); }
        }

        public string SiteUrl => SearchText?.Trim();

        /// <summary>The user name typed in the user box.</summary>
        public string SearchUserName
        {
            get => _searchUserName;
            set { _searchUserName = value; NotifyOfPropertyChange(() => SearchUserName); NotifyOfPropertyChange(() => UserName); }
        }

        public string UserName => SearchUserName?.Trim();

        public string Password
        {
            get => _password;
            set { _password = value; NotifyOfPropertyChange(() => Password); }
        }

        public bool IsSiteUrlDropDownOpen { get; set; }

        public bool IsDropDownOpen { get; set; }

        public bool IsAccessTokenAuth { get; set; }

        /// <summary>The ways to sign in the form offers (the combo box named AuthenticationBox).</summary>
        public List<AuthenticationType> AuthenticationBox { get; } = new List<AuthenticationType>
        {
            AuthenticationType.CredentialsManager, AuthenticationType.BrowserBased, AuthenticationType.AppOnly
        };

        public AuthenticationType SelectedAuthenticationBox
        {
            get => AuthenticationType;
            set => AuthenticationType = value;
        }

        public AuthenticationType AuthenticationType
        {
            get => _authenticationType;
            set
            {
                _authenticationType = value;
                NotifyOfPropertyChange(() => AuthenticationType);
                NotifyOfPropertyChange(() => SelectedAuthenticationBox);
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                if (!_isDirty) return null;
                // The view binds the boxes SearchText and SearchUserName; the validator names what they hold SiteUrl and UserName.
                var name = columnName == nameof(SearchText) ? nameof(SiteUrl) : columnName == nameof(SearchUserName) ? nameof(UserName) : columnName;
                return _validator.Validate(this).Errors.FirstOrDefault(e => e.PropertyName == name)?.ErrorMessage;
            }
        }

        /// <summary>The form starts over from the address typed in the picker.</summary>
        public void Initialize(string siteUrl)
        {
            _isDirty = false;
            SearchText = siteUrl;
            SearchUserName = Password = ErrorMessage = null;
            AuthenticationType = AuthenticationType.CredentialsManager;
            IsAccessTokenAuth = false;
        }

        public async Task Save()
        {
            _isDirty = true;
            NotifyOfPropertyChange(string.Empty);
            // The form shows why it does not save (the boxes show no message, the PasswordBox not even an outline): the first error of each box.
            var result = _validator.Validate(this);
            ErrorMessage = result.IsValid ? null : string.Join(Environment.NewLine, result.Errors.GroupBy(e => e.PropertyName).Select(g => g.First().ErrorMessage));
            if (!result.IsValid)
                return;
            if (AuthenticationType == AuthenticationType.BrowserBased)
            {
                OpenBrowserSignIn();
                return;
            }
            await SaveConnection(SiteUrl, null, null);
        }

        /// <summary>Opens the browser sign-in; kept out of Save so that Save loads where the sign-in's WPF types don't (Mono's tests).</summary>
        private void OpenBrowserSignIn() =>
            BrowserLoginDialogViewModel = new BrowserLoginDialogViewModel(SiteUrl, ViewModelId, EventAggregator, _governanceBaseFactory.GovernanceConfigPackage, IsAccessTokenAuth);

        /// <summary>The browser sign-in's result: the connection is saved with its cookies (and its Microsoft sign-in).</summary>
        public async void Handle(CookieSenderMessage message)
        {
            if (message.ViewModelId != ViewModelId || message.IsCookiesCleared)
                return;
            BrowserLoginDialogViewModel = null;
            if (!string.IsNullOrEmpty(message.ErrorMsg) || message.Cookies == null || message.Cookies.Count == 0)
            {
                ErrorMessage = "The browser sign-in failed: " + (message.ErrorMsg ?? "no cookies were received.");
                return;
            }
            await SaveConnection(message.SiteUrl ?? SiteUrl, message.Cookies.Cast<Cookie>().ToList(), message.MicrosoftConnection);
        }

        private async Task SaveConnection(string siteUrl, List<Cookie> cookies, MicrosoftConnection microsoftConnection)
        {
            var uri = new Uri(siteUrl);
            var url = uri.AbsoluteUri.TrimEnd('/');
            var connection = new Connection
            {
                Id = Guid.NewGuid().ToString(),
                SiteUrl = url,
                SiteName = url,
                Domain = uri.GetLeftPart(UriPartial.Authority),
                RootSiteUrl = url,
                SPVersion = SharePointVersion.SPO,
                AuthenticationType = AuthenticationType,
                IsAccessTokenAuth = IsAccessTokenAuth,
                Credentials = AuthenticationType == AuthenticationType.CredentialsManager ? new Basic { UserName = UserName, Password = Password } : null,
                Cookies = cookies,
                MicrosoftConnections = microsoftConnection == null ? null : new List<MicrosoftConnection> { microsoftConnection }
            };
            try
            {
                IsBusy = true;
                ErrorMessage = null;
                using (var provider = _governanceBaseFactory.GetInstance<ISPDataProvider>())
                    await provider.GetSite(connection, 0);
            }
            catch (Exception ex)
            {
                _governanceBaseFactory.GovernanceConfigPackage?.Logger?.LogException(ex);
                ErrorMessage = "Unable to connect to the site: " + ex.Message;
                return;
            }
            finally
            {
                IsBusy = false;
            }

            _connectionManager.SaveConnection(connection);
            EventAggregator.PublishOnUIThread(new AutoConnectMessage { ViewModelId = _parentId, Connection = connection, Mode = ConnectionSaveMode.Add });
            Close();
        }

        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseDialogMessage(_parentId, GetType()));
        }
    }
}

using Caliburn.Micro;
using FluentValidation.Results;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// The add-connection area of a screen: a connection picker of the screen (ParentViewModelId)
    /// asks for a new SharePoint connection (AddConnectionMessage), the user completes the address
    /// and sign-in, and Save checks the site answers, keeps the connection (saved for later runs, or
    /// for this run only) and tells the pickers (AutoConnectMessage) so the asking one selects it.
    /// </summary>
    public class AddConnectionDialogViewModel : DialogBase, IHandle<AddConnectionMessage>, IDataErrorInfo
    {
        private readonly AddConnectionValidator validator = new AddConnectionValidator();
        private readonly IConnectionManager connectionManager;
        private readonly ITemporaryConnectionManager temporaryConnectionManager;
        private bool isDirty;
        private string siteUrl;
        private string userName;
        private string password;
        private string errorMessage;
        private bool saveConnection = true;
        private AuthenticationType authenticationType = AuthenticationType.CloudServiceAuthentication;

        public AddConnectionDialogViewModel(IEventAggregator eventAggregator, IConnectionManager connectionManager,
            ITemporaryConnectionManager temporaryConnectionManager, Guid parentViewModelId, IMigrationBaseFactory migrationBaseFactory = null)
        {
            EventAggregator = eventAggregator;
            this.connectionManager = connectionManager;
            this.temporaryConnectionManager = temporaryConnectionManager;
            ParentViewModelId = parentViewModelId;
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            PopupTitle = "Add Connection";
            EventAggregator?.Subscribe(this);
        }

        #region Fields

        /// <summary>The picker side that asked; the AutoConnectMessage names it so that picker selects the connection.</summary>
        public ConnectionLocator ConnectionLocator { get; set; }

        public string SiteUrl
        {
            get => siteUrl;
            set { siteUrl = value; NotifyOfPropertyChange(() => SiteUrl); }
        }

        public string UserName
        {
            get => userName;
            set { userName = value; NotifyOfPropertyChange(() => UserName); }
        }

        public string Password
        {
            get => password;
            set { password = value; NotifyOfPropertyChange(() => Password); }
        }

        /// <summary>The sign-ins a SharePoint connection may use.</summary>
        public List<AuthenticationType> AuthenticationTypes { get; } = new List<AuthenticationType>
        {
            AuthenticationType.CloudServiceAuthentication,
            AuthenticationType.Credentials,
            AuthenticationType.WindowsAuthentication
        };

        public AuthenticationType AuthenticationType
        {
            get => authenticationType;
            set
            {
                authenticationType = value;
                NotifyOfPropertyChange(() => AuthenticationType);
                NotifyOfPropertyChange(() => IsCredentialsRequired);
            }
        }

        /// <summary>User name and password are asked for Credentials sign-in only.</summary>
        public bool IsCredentialsRequired => AuthenticationType == AuthenticationType.Credentials;

        /// <summary>Saved for later runs (connection manager) or kept for this run only (temporary connections).</summary>
        public bool SaveConnection
        {
            get => saveConnection;
            set { saveConnection = value; NotifyOfPropertyChange(() => SaveConnection); }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        #endregion

        #region Validation

        public string Error
        {
            get
            {
                var results = SelfValidate();
                return results != null && results.Errors.Any() ? string.Join(",", results.Errors.Select(p => p.ErrorMessage)) : string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                var results = SelfValidate();
                var item = results?.Errors.FirstOrDefault(x => string.Equals(x.PropertyName, columnName, StringComparison.OrdinalIgnoreCase));
                return item?.ErrorMessage ?? string.Empty;
            }
        }

        /// <summary>Fields show their errors only once Save was pressed.</summary>
        private ValidationResult SelfValidate()
        {
            return isDirty ? validator.Validate(this) : null;
        }

        #endregion

        /// <summary>
        /// A picker of the parent screen asked for a connection: the form starts over from the
        /// address the user typed, for the picker's side.
        /// </summary>
        public void Handle(AddConnectionMessage message)
        {
            if (message == null || message.ViewModelId != ParentViewModelId || message.ConnectionType == ConnectionType.Alfresco)
                return;
            isDirty = false;
            ConnectionLocator = message.ConnectionLocator;
            SiteUrl = message.SiteUrl;
            UserName = Password = ErrorMessage = null;
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>
        /// Checks the form, builds the connection, checks the site answers with it, keeps it and
        /// tells the pickers; the area then closes. A site that does not answer leaves the form open
        /// with the reason.
        /// </summary>
        public async Task Save()
        {
            isDirty = true;
            NotifyOfPropertyChange(string.Empty);
            if (!validator.Validate(this).IsValid)
                return;

            var connection = BuildConnection();
            try
            {
                IsBusy = true;
                ErrorMessage = null;
                if (MigrationBaseFactory != null)
                    await Task.Run(() =>
                    {
                        using (var provider = SPContentFactory(connection, connection.SiteUrl, MigrationBaseFactory))
                            provider.GetLists();
                    });
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                ErrorMessage = "Unable to connect to the site: " + ex.Message;
                return;
            }
            finally
            {
                IsBusy = false;
            }

            if (SaveConnection)
                connectionManager.SaveConnection(connection);
            else
                temporaryConnectionManager.SaveConnection(connection);

            EventAggregator?.PublishOnUIThread(new AutoConnectMessage
            {
                ViewModelId = ParentViewModelId,
                ConnectionLocator = ConnectionLocator,
                Connection = connection,
                Mode = ConnectionSaveMode.Add
            });
            Close();
        }

        /// <summary>The connection the form describes; it is listed under the site's address.</summary>
        internal Connection BuildConnection()
        {
            var uri = new Uri(SiteUrl.Trim());
            var url = uri.AbsoluteUri.TrimEnd('/');
            return new Connection
            {
                Id = Guid.NewGuid().ToString(),
                SiteUrl = url,
                SiteName = url,
                Domain = uri.GetLeftPart(UriPartial.Authority),
                RootSiteUrl = uri.GetLeftPart(UriPartial.Authority),
                AuthenticationType = AuthenticationType,
                IsNetworkCredentials = AuthenticationType == AuthenticationType.WindowsAuthentication,
                Credentials = IsCredentialsRequired ? new Basic { UserName = UserName, Password = Password } : null
            };
        }

        /// <summary>
        /// Closes the area: the parent screen hides it on the CloseDialogMessage (and may drop it,
        /// unsubscribing it through EventAggregator, so the aggregator is kept here). A screen that
        /// keeps it gets it back on the next request of its pickers.
        /// </summary>
        public override void Close()
        {
            EventAggregator?.PublishOnUIThread(new CloseDialogMessage(ParentViewModelId, GetType()));
        }
    }
}

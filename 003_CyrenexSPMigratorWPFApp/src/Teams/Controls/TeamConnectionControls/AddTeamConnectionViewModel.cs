using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls
{
    /// <summary>
    /// The in-screen form of the Teams connection step that adds (or edits) a Microsoft 365
    /// connection: it signs the account in with its user name and password (Teams app), saves it
    /// and tells the connection list (CloseAddDialogMessage) that it closed. An account that has not
    /// yet consented to the app is saved unsigned; the list then signs it in through the sign-in page
    /// and its consent.
    /// </summary>
    public class AddTeamConnectionViewModel : BaseWidgetScreen
    {
        private readonly IMicrosoftConnectionManager _microsoftConnectionManager;
        private readonly List<MicrosoftConnection> _existingConnections;
        private readonly IMetroDialogManager _dialogManager;
        private string userName;
        private string password;
        private string errorMessage;
        private bool hasError;
        private AuthenticationType authenticationType = AuthenticationType.BasicAuth;

        public ConnectionSaveMode SaveMode { get; set; }

        /// <summary>True for the source tenant's form, false for the destination's.</summary>
        public bool IsSource { get; }

        public string Header => IsSource ? "Add a New Source Connection" : "Add a New Destination Connection";

        public AuthenticationType AuthenticationType
        {
            get => authenticationType;
            set
            {
                authenticationType = value;
                NotifyOfPropertyChange(() => AuthenticationType);
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                NotifyOfPropertyChange(() => UserName);
                NotifyOfPropertyChange(() => CanConnect);
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanConnect);
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        /// <summary>The last sign-in failed (ErrorMessage says why); the form stays open.</summary>
        public bool HasError
        {
            get => hasError;
            set
            {
                hasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }

        /// <summary>The connection signed in and saved; null until Connect succeeds.</summary>
        public MicrosoftConnection MicrosoftConnection { get; private set; }

        public bool CanConnect => !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrEmpty(Password);

        public AddTeamConnectionViewModel(IMicrosoftConnectionManager microsoftConnectionManager, IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, MigrationConfigPackage migrationConfig, Guid parentId, List<MicrosoftConnection> existingConnections, bool isSource, IMetroDialogManager dialogManager)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _microsoftConnectionManager = microsoftConnectionManager;
            _existingConnections = existingConnections ?? new List<MicrosoftConnection>();
            _dialogManager = dialogManager;
            MigrationConfig = migrationConfig ?? MigrationConfig;
            IsSource = isSource;
            SaveMode = ConnectionSaveMode.Save;
        }

        /// <summary>
        /// Signs the account in and saves it. A new connection (Save) for an account already in
        /// the list is refused; an edit (Update) replaces the saved one of the same account.
        /// </summary>
        public async void Connect()
        {
            await ConnectAsync();
        }

        public async Task<bool> ConnectAsync()
        {
            HasError = false;
            ErrorMessage = null;
            if (!CanConnect)
                return Fail("Enter the user name and password.");
            string account = UserName.Trim();
            if (SaveMode != ConnectionSaveMode.Update && _existingConnections.Any(c => string.Equals(c.DisplayableId, account, StringComparison.OrdinalIgnoreCase)))
                return Fail($"A connection for {account} already exists.");
            try
            {
                SetBusy(true, "Signing in...");
                var module = MigrationConfig?.MigrationModule ?? default(MigrationModule);
                MicrosoftConnection connection;
                try
                {
                    connection = await new TeamsAuth(module).GetAuthContextAsync(new AuthorizeParameters { UserName = account, Password = Password }, module);
                }
                catch (OAuth2Exception ex) when (ex.Message.Contains("AADSTS65001"))
                {
                    // No consent to the app yet, which only the sign-in page gives: the list's sign-in asks for it.
                    connection = new MicrosoftConnection { Id = Guid.NewGuid().ToString(), DisplayableId = account, AuthenticationModule = AuthenticationModule.TeamsMigrator, MigrationModule = module, ConnectedDate = DateTime.Now };
                }
                connection.DisplayableId = string.IsNullOrEmpty(connection.DisplayableId) ? account : connection.DisplayableId;
                connection.Password = Password;
                connection.AuthenticationType = AuthenticationType;
                if (string.IsNullOrEmpty(connection.TenantName) && account.Contains("@"))
                    connection.TenantName = account.Substring(account.IndexOf('@') + 1);
                if (SaveMode == ConnectionSaveMode.Update)
                    connection.Id = _existingConnections.FirstOrDefault(c => string.Equals(c.DisplayableId, account, StringComparison.OrdinalIgnoreCase))?.Id ?? connection.Id;
                _microsoftConnectionManager.SaveMicrosoftConnection(connection);
                MicrosoftConnection = connection;
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(AddTeamConnectionViewModel)));
                return true;
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex, "");
                return Fail("Sign-in failed: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>Closes the form without a change.</summary>
        public void Cancel()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(AddTeamConnectionViewModel), true));
        }

        private bool Fail(string message)
        {
            ErrorMessage = message;
            HasError = true;
            return false;
        }
    }
}

/*
 * Handle must run before Save: it resets the form and records which picker asked, and Save later
 * names that picker in its message. The isDirty flag links the two: Handle clears it, and Save
 * sets it so the validation bindings start showing errors. Save checks the form, then tries a
 * login through the factory's Alfresco service when a factory was given. Only if that succeeds
 * does it keep the connection and publish. Any exception stops the save and leaves the form open
 * with the reason.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoConnectionDialog
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
    using Cyrenex.SPMigrator.Services.Connections;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Alfresco;
    using Cyrenex.SPMigrator.WPF.App.Messages;
    using FluentValidation.Results;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// The add-connection area of an Alfresco screen: its Alfresco picker asks for a connection
    /// (AddConnectionMessage of type Alfresco), the user gives the repository's address and
    /// account, and Save logs in to the repository, keeps the connection (saved, or for this run
    /// only) and tells the pickers (AutoAlfrescoConnectMessage) so the asking one selects it.
    /// </summary>
    public class AlfrescoConnectionDialogViewModel : DialogBase, IHandle<AddConnectionMessage>, IDataErrorInfo
    {
        private readonly AddConnectionValidator validator = new AddConnectionValidator();
        private readonly IAlfrescoConnectionManager connectionManager;
        private readonly ITemporaryAlfrescoConnectionManager temporaryConnectionManager;
        /// <summary>
        /// False from a fresh request until Save; while false, SelfValidate returns null, so Error
        /// and the indexer return empty strings and an untouched form shows no field errors.
        /// </summary>
        private bool isDirty;
        private string siteUrl;
        private string userName;
        private string password;
        private string errorMessage;
        private bool saveConnection = true;

        public AlfrescoConnectionDialogViewModel(IEventAggregator eventAggregator, IAlfrescoConnectionManager connectionManager,
            ITemporaryAlfrescoConnectionManager temporaryConnectionManager, Guid parentViewModelId, IMigrationBaseFactory migrationBaseFactory = null)
        {
            EventAggregator = eventAggregator;
            this.connectionManager = connectionManager;
            this.temporaryConnectionManager = temporaryConnectionManager;
            ParentViewModelId = parentViewModelId;
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            PopupTitle = "Add Alfresco Connection";
            // The subscription is what routes AddConnectionMessage to Handle; requests from other
            // screens reach it too, so Handle filters them by ViewModelId.
            EventAggregator?.Subscribe(this);
        }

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

        public string Error
        {
            get
            {
                var results = SelfValidate();
                // All messages are joined with commas; the result is empty when the form is valid
                // or not yet saved.
                return results != null && results.Errors.Any() ? string.Join(",", results.Errors.Select(p => p.ErrorMessage)) : string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                var results = SelfValidate();
                // Names are matched ignoring case, so a binding asking for "siteurl" still gets
                // the SiteUrl error.
                var item = results?.Errors.FirstOrDefault(x => string.Equals(x.PropertyName, columnName, StringComparison.OrdinalIgnoreCase));
                return item?.ErrorMessage ?? string.Empty;
            }
        }

        /// <summary>
        /// The whole object is validated on each call, so every bound field re-runs the full
        /// validator.
        /// </summary>
        private ValidationResult SelfValidate() => isDirty ? validator.Validate(this) : null;

        /// <summary>An Alfresco picker of the parent screen asked: the form starts over from the typed address.</summary>
        public void Handle(AddConnectionMessage message)
        {
            // Only Alfresco requests are taken here; the SharePoint add-connection area skips
            // exactly these with the opposite test.
            if (message == null || message.ViewModelId != ParentViewModelId || message.ConnectionType != ConnectionType.Alfresco)
                return;
            isDirty = false;
            ConnectionLocator = message.ConnectionLocator;
            SiteUrl = message.SiteUrl;
            // The chained assignment clears all three to null, so nothing from an earlier
            // connection carries over.
            UserName = Password = ErrorMessage = null;
            // An empty property name tells the bindings that everything changed, so validation
            // marks left from a previous attempt are re-queried and cleared.
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>
        /// Checks the form, logs in to the repository with the account (when the screen's services
        /// are at hand), keeps the connection and tells the pickers; a refused login keeps the form
        /// open with the reason.
        /// </summary>
        public async Task Save()
        {
            // isDirty is set before the notification, so the re-queried bindings now show each
            // field's error.
            isDirty = true;
            NotifyOfPropertyChange(string.Empty);
            if (!validator.Validate(this).IsValid)
                return;

            var connection = new AlfrescoConnection
            {
                Id = Guid.NewGuid().ToString(),
                SiteUrl = SiteUrl.Trim().TrimEnd('/'),
                UserName = UserName,
                Password = Password
            };
            try
            {
                IsBusy = true;
                ErrorMessage = null;
                // Without a factory there is no service to log in with, so the connection is kept
                // unchecked.
                if (MigrationBaseFactory != null)
                {
                    using (var service = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                        service.Token = await service.InitializeAccessToken(connection);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                ErrorMessage = "Unable to connect to Alfresco: " + ex.Message;
                // Returning here leaves the connection unsaved and the form open; the finally
                // block still clears IsBusy.
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only after a successful login or when no check was possible.
            if (SaveConnection)
                connectionManager.SaveAlfrescoConnection(connection);
            else
                temporaryConnectionManager.SaveAlfrescoConnection(connection);

            // The message is published before Close, so the picker named by ConnectionLocator can
            // select the new connection.
            EventAggregator?.PublishOnUIThread(new AutoAlfrescoConnectMessage
            {
                ViewModelId = ParentViewModelId,
                ConnectionLocator = ConnectionLocator,
                Connection = connection
            });
            Close();
        }

        /// <summary>Closes the area: the parent screen hides it on the CloseDialogMessage.</summary>
        public override void Close()
        {
            EventAggregator?.PublishOnUIThread(new CloseDialogMessage(ParentViewModelId, GetType()));
        }
    }
}

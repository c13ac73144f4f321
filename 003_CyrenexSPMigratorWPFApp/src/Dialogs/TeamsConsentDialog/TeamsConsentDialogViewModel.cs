using Cyrenex.SPMigrator.SKModels.Graph;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.TeamsConsentDialog
{
    /// <summary>
    /// Asks the signed-in account to consent to the permissions the app (SharePoint, Teams or
    /// Education Teams) requests, as the sign-in page listed them. Accept ends the dialog with Ok,
    /// which lets the caller redeem the consent; Cancel (or the close button) ends it with Close.
    /// </summary>
    public class TeamsConsentDialogViewModel : DialogBase
    {
        private string userName;
        private string appName;
        private List<ADPermissionScope> scopes;

        /// <summary>The account the consent is given for.</summary>
        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        /// <summary>The app asking ("SharePoint", "Teams", "Education Teams").</summary>
        public string AppName
        {
            get => appName;
            set
            {
                appName = value;
                NotifyOfPropertyChange(() => AppName);
            }
        }

        /// <summary>The permissions requested; the list shows each one's description.</summary>
        public List<ADPermissionScope> Scopes
        {
            get => scopes;
            set
            {
                scopes = value;
                NotifyOfPropertyChange(() => Scopes);
                NotifyOfPropertyChange(() => HasScopes);
            }
        }

        public bool HasScopes => Scopes != null && Scopes.Count > 0;

        public TeamsConsentDialogViewModel(string userName, string appName, List<ADPermissionScope> scopes)
        {
            UserName = userName;
            AppName = appName;
            Scopes = scopes ?? new List<ADPermissionScope>();
            PopupTitle = $"Permissions requested by the Cyrenex {appName} App";
        }

        /// <summary>Consent given: the caller redeems the consent page for a sign-in code.</summary>
        public void Accept()
        {
            Proceed(Scopes);
        }

        public void Cancel()
        {
            Close();
        }
    }
}

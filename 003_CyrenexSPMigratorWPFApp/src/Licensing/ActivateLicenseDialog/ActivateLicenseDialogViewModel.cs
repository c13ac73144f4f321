using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.WPF.App.Dialogs;

namespace Cyrenex.SPMigrator.WPF.App.Licensing.ActivateLicenseDialog
{
    /// <summary>
    /// The licence dialog the section homes show while the licence is not in force: it says why
    /// (expired, or the data limit reached) and offers to activate a licence key. Activation asks
    /// the licensing service for the licence it grants; the licence server is not rebuilt and its
    /// stand-in grants no package, so activation never succeeds and the gate stays shut.
    /// </summary>
    public class ActivateLicenseDialogViewModel : DialogBase
    {
        private readonly ILicensingService _licensingService;
        private string _licenseKey;
        private string _errorMessage;

        public ActivateLicenseDialogViewModel(ILicensingService licensingService)
        {
            _licensingService = licensingService;
        }

        /// <summary>Shows the key entry.</summary>
        public bool ShowLicense { get; set; }

        /// <summary>Shows the expired (or limit reached) notice.</summary>
        public bool ShowLicenseExpired { get; set; }

        public string ExpiredTitle { get; set; }

        public string ExpiredMessage { get; set; }

        /// <summary>True once a key was activated and the licence grants a package.</summary>
        public bool ActivationSuccess { get; private set; }

        public string LicenseKey
        {
            get => _licenseKey;
            set { _licenseKey = value; NotifyOfPropertyChange(() => LicenseKey); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        /// <summary>
        /// Activates the entered key: it succeeds only when the licence the service then grants
        /// holds a package. The dialog stays open with the refusal otherwise.
        /// </summary>
        public void Activate()
        {
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                ErrorMessage = "Please enter a license key.";
                return;
            }
            var license = _licensingService.LicenseObject();
            ActivationSuccess = license?.Packages != null && license.Packages.Count > 0;
            if (!ActivationSuccess)
            {
                ErrorMessage = "The license could not be activated.";
                return;
            }
            MigratorClientContext.Current.LicenseInfo = license;
            MigratorClientContext.Current.IsLicenseExpired = false;
            Close();
        }
    }
}

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Asks the sections to show the licence dialog (the licence is not in force).
    /// Dialog carries how to show it (ShowLicense, ShowLicenseExpired, ExpiredTitle, ExpiredMessage).
    /// </summary>
    public class ShowLicenseDialogMessage
    {
        public Licensing.ActivateLicenseDialog.ActivateLicenseDialogViewModel Dialog { get; set; }
    }
}

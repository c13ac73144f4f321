namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Asks the sections to show the licence dialog (the licence is not in force).
    /// The dialog to show (Dialog: ShowLicense, ShowLicenseExpired, ExpiredTitle, ExpiredMessage) is
    /// added with the licence dialog's view model, which no file holds yet.
    /// </summary>
    public class ShowLicenseDialogMessage
    {
    }
}

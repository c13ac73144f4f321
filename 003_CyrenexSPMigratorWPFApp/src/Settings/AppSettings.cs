namespace Cyrenex.SPMigrator.WPF.App.Settings
{
    /// <summary>
    /// The program's choices kept between runs (stored as JSON under a SettingKeys key): the Teams
    /// intro dialog's don't-show-again and the close dialog's don't-ask-again.
    /// </summary>
    public class AppSettings
    {
        /// <summary>Read by TeamsIntroDialogViewModel.CanShowTeamsIntroDialog.</summary>
        public bool NotShowTeamsIntro { get; set; }

        /// <summary>The main window closes without showing the close dialog.</summary>
        public bool DontAskOnClose { get; set; }
    }
}

/*
 * Loads and saves the application-close settings as JSON under a single settings key through the
 * migration history manager. GetSettings replaces the default AppSettings with the stored copy
 * when one exists. SaveSettings writes the current settings and then calls Continue. Failures in
 * either method are logged through the manager's logger and not rethrown.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AppCloseDialog
{
    using Caliburn.Micro;
    using MahApps.Metro.Controls.Dialogs;
    using Newtonsoft.Json;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
    using Cyrenex.SPMigrator.WPF.App.Settings;
    using Services.MigrationHistory;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The application close dialog view model.
    /// </summary>
    public class AppCloseDialogViewModel : MetroDialogViewModel
    {
        private AppSettings settings;

        private IMigrationHistoryManager MigrationHistoryManager { get; set; }

        /// <summary>
        /// Gets or sets the application settings.
        /// </summary>
        public AppSettings Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                this.settings = value;
                this.NotifyOfPropertyChange(() => this.Settings);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppCloseDialogViewModel" /> class.
        /// </summary>
        public AppCloseDialogViewModel()
        {
            Settings = new AppSettings();
            // The history manager is resolved from the Caliburn container rather than passed in.
            MigrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <returns><see cref="System.Threading.Tasks.Task"/> representing the asynchronous operation.</returns>
        public async Task GetSettings()
        {
            try
            {
                var dataTable = await this.MigrationHistoryManager.GetAppSettingsAsync(SettingKeys.AppCloseSettings);

                // When nothing is stored the default AppSettings from the constructor stay in
                // place. Assigning through the property notifies the view of the replacement.
                if (dataTable != null)
                {
                    this.Settings = JsonConvert.DeserializeObject<AppSettings>(dataTable.Value);
                }
            }
            catch (Exception e)
            {
                // A load failure is only logged, and the current settings are kept.
                this.MigrationHistoryManager.CyrenexBaseConfig.Logger.LogException(e, string.Empty);
            }
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public async void SaveSettings()
        {
            try
            {
                // The method is async void, so callers cannot await it. The try/catch therefore
                // keeps any exception from the awaited write inside the method.
                await this.MigrationHistoryManager.UpdateAppSettingsAsync(SettingKeys.AppCloseSettings, JsonConvert.SerializeObject(this.Settings));
                // Continue is reached only after the write completes without an exception.
                this.Continue();
            }
            catch (Exception e)
            {
                this.MigrationHistoryManager.CyrenexBaseConfig.Logger.LogException(e, string.Empty);
            }
        }
    }
}

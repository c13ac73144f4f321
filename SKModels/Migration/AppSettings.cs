namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// One stored setting: its key and its value, the settings object as JSON.
    /// </summary>
    public class AppSettings
    {
        public SettingKeys Key { get; set; }

        public string Value { get; set; }
    }
}

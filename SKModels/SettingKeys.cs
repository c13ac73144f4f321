namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Keys the program's settings are stored under in the local store (one JSON value a key).
    /// </summary>
    public enum SettingKeys
    {
        /// <summary>General settings of the program, such as the Teams intro choice.</summary>
        AppSettings,

        /// <summary>The choices of the close dialog shown when the main window closes.</summary>
        AppCloseSettings
    }
}

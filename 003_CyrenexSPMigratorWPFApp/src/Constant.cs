namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Fixed values of the program.
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// The Access Analyzer program the menu starts: its exe ships beside this one.
        /// </summary>
        public const string MigratorExeName = "Cyrenex.AccessAnalyzer.exe";

        /// <summary>
        /// Name of the first entry of a column chooser, which shows or hides every column.
        /// </summary>
        public const string SelectAll = "Select All";

        /// <summary>
        /// Folder, under the user's temp folder, that a downloaded installer of a new version is saved in.
        /// </summary>
        public const string StoragePath = "SPMigratorUpdates";

        /// <summary>
        /// Default text of a confirmation dialog's link.
        /// </summary>
        public const string DownloadNow = "Download Now";
    }
}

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
    }
}

namespace Cyrenex.SPMigrator.SKModels.Deployment
{
    /// <summary>
    /// A release of the program offered by the update server: where its installer is downloaded
    /// from and where its release notes are read. The addresses default to the update server on
    /// this machine (ServerUrl), which a setting may change.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>The update server's address.</summary>
        public static string ServerUrl { get; set; } = "http://127.0.0.1:8085";

        public string Version { get; set; }

        public string DownloadUrl { get; set; } = ServerUrl + "/download/setup.exe";

        public string HelpUrl { get; set; } = ServerUrl + "/releasenotes";
    }
}

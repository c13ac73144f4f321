namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>The OAuth applications and addresses of the cloud storage services the app imports from.</summary>
    public static class CloudConfig
    {
        public static CloudAppConfig BoxConfig { get; } = new CloudAppConfig("Box", "http://127.0.0.1:7960", "http://127.0.0.1:7969/box/");

        public static CloudAppConfig DropboxConfig { get; } = new CloudAppConfig("Dropbox", "http://127.0.0.1:7961", "http://127.0.0.1:7968/dropbox/");

        public static CloudAppConfig GoogleDriveConfig { get; } = new CloudAppConfig("GoogleDrive", "http://127.0.0.1:7962", "http://127.0.0.1:7967/googledrive/");
    }
}

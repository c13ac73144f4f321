namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>The OAuth applications and addresses of the cloud storage services the app imports from.</summary>
    public static class CloudConfig
    {
        public static CloudAppConfig BoxConfig { get; } = new CloudAppConfig("Box", "http://127.0.0.1:7960", "http://127.0.0.1:7969/box/");

        public static CloudAppConfig DropboxConfig { get; } = new CloudAppConfig("Dropbox", "http://127.0.0.1:7961", "http://127.0.0.1:7968/dropbox/");

        public static CloudAppConfig GoogleDriveConfig { get; } = new CloudAppConfig("GoogleDrive", "http://127.0.0.1:7962", "http://127.0.0.1:7967/googledrive/");

        /// <summary>
        /// OneDrive: its drive REST paths are Graph's (v1.0), its sign-in the Microsoft identity platform's (tenant "common").
        /// The screen takes a page on the redirect's host for the redirect, so the redirect is on another host than the sign-in.
        /// </summary>
        public static CloudAppConfig OneDriveConfig { get; } = new CloudAppConfig("OneDrive", "http://127.0.0.1:7800/v1.0", "http://localhost:7966/onedrive/",
            "http://127.0.0.1:7820/common", "offline_access+Files.Read.All+User.Read");
    }
}

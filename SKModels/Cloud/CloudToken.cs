using System;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>An OAuth token a cloud storage service (Box, Dropbox, OneDrive, Google Drive) signed in with.</summary>
    public class CloudToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        /// <summary>Lifetime in seconds, as the token endpoint sends it.</summary>
        public int ExpiresIn { get; set; }
        /// <summary>When the token stops being valid (local time).</summary>
        public DateTime ExpiresOn { get; set; }
    }
}

using System;

namespace Cyrenex.SPMigrator.SKModels.Office365API
{
    /// <summary>A site collection's properties as the tenant admin API reads and sets them.</summary>
    public class SKSiteProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Template { get; set; }
        /// <summary>Bytes used.</summary>
        public long StorageUsage { get; set; }
        /// <summary>The storage quota and its warning level, in megabytes.</summary>
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
        public Governance.SharingCapabilities SharingCapability { get; set; }
        public DateTime LastContentModifiedDate { get; set; }
    }
}

using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// Result of migrating the versions of one file.
    /// </summary>
    public class MigratedItemInfo
    {
        public bool IsMigrated { get; set; }
        public string AlfrescoSrcItemID { get; set; }
        public int DestItemId { get; set; }
        public string FileUrl { get; set; }
        public string ExceptionMsg { get; set; }
        /// <summary>Destination versions to delete afterwards (versions deleted in the source).</summary>
        public List<int> VersionsToDelete { get; set; }
    }
}

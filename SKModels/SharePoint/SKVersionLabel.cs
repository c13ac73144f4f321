namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>A version of an item as its version history lists it.</summary>
    public class SKVersionLabel
    {
        /// <summary>The label, e.g. "2.1".</summary>
        public string VersionLabel { get; set; }
        /// <summary>The version number as SharePoint counts it (512 per major version).</summary>
        public int VersionNumber { get; set; }
        public bool IsCurrentVersion { get; set; }
        public bool IsDeleted { get; set; }
    }
}

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>A version of an item to migrate, split into its major and minor parts.</summary>
    public class ItemVersionInfo
    {
        public int VersionNumber { get; set; }
        public int MajorVersionValue { get; set; }
        public int MinorVersionValue { get; set; }
        public bool IsDeletedVersion { get; set; }
    }
}

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A folder of a library with what it holds (every level below it).</summary>
    public class SPFolderProperties
    {
        public string Name { get; set; }
        public string FolderUrl { get; set; }
        public string SiteUrl { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public int TotalFileCount { get; set; }
        public int TotalFolderCount { get; set; }
        /// <summary>In bytes.</summary>
        public long TotalSize { get; set; }
    }
}

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>One version of a library file to download, and where it lands below the export folder.</summary>
    public class SKFileInfo
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>The file's URL relative to the site.</summary>
        public string RelativeUrl { get; set; }
        public string AbsoluteUrl { get; set; }
        /// <summary>The version label put into the file name ("" for the current version).</summary>
        public string Version { get; set; }
        /// <summary>The version's number as SharePoint counts it (512 per major version).</summary>
        public string VersionNumber { get; set; }
        /// <summary>The path below the export folder the version is written to.</summary>
        public string FileVersionUrl { get; set; }
        public string SourceRelativePath { get; set; }
    }
}

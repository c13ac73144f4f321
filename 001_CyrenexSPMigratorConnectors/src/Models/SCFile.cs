namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    /// <summary>
    /// SCFile
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFileOrFolderBase" />
    public class SCFile:SCFileOrFolderBase
    {
          /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        /// <value>
        /// The size in bytes.
        /// </value>
        public double FileSizeInBytes { get; set; }

        /// <summary>
        /// Gets or sets the type of the MIME.
        /// </summary>
        /// <value>
        /// The type of the MIME.
        /// </value>
        public string MimeType { get; set; }

        /// <summary>
        /// Gets or sets the folder path of the file in the source.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the source site URL.
        /// </summary>
        public string SrcSiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the file name as the source system holds it.
        /// </summary>
        public string ExternalFileName { get; set; }

        /// <summary>
        /// Gets or sets the current version of the file in the source.
        /// </summary>
        public double CurrentVersion { get; set; }

        /// <summary>
        /// Gets or sets the full destination path of the file.
        /// </summary>
        public string DestPath { get; set; }

        /// <summary>
        /// Gets or sets the destination folder URL.
        /// </summary>
        public string DestUrl { get; set; }

        /// <summary>
        /// Gets or sets the destination site name.
        /// </summary>
        public string DestSiteName { get; set; }

        /// <summary>
        /// Gets or sets the destination site URL.
        /// </summary>
        public string DestSiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the destination version.
        /// </summary>
        public double DestVersion { get; set; }

        /// <summary>
        /// Gets or sets the roll-back token of the migration group.
        /// </summary>
        public string MigrationGroupToken { get; set; }
    }
}

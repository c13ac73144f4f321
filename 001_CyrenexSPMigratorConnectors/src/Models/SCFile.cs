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
    }
}

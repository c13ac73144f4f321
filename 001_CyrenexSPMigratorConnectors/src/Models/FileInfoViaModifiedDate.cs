using System;

namespace Cyrenex.SPMigrator.Connectors.Models
{
    /// <summary>
    /// What the destination holds for a source file: its version there and the modified time the
    /// migration stamped on it from the source.
    /// </summary>
    public class FileInfoViaModifiedDate
    {
        /// <summary>
        /// Gets or sets a value indicating whether the file is in the target.
        /// </summary>
        public bool IsFileExistsInTarget { get; set; }

        /// <summary>
        /// Gets or sets the version number of the destination item (major * 512 + minor).
        /// </summary>
        public int DestinationVersion { get; set; }

        /// <summary>
        /// Gets or sets the same version as major.minor.
        /// </summary>
        public double FileVersionInSource { get; set; }

        /// <summary>
        /// Gets or sets the source modified time (UTC) the destination item carries.
        /// </summary>
        public DateTime ItemModifiedTimeInSource { get; set; }
    }
}

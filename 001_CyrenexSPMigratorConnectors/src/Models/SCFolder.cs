namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    /// <summary>
    /// SCFolder
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFileOrFolderBase" />
    public class SCFolder:SCFileOrFolderBase
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPublishing
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldPublishing:SCField
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is rich text.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is rich text; otherwise, <c>false</c>.
        /// </value>
        public bool IsRichText { get; set; }

        /// <summary>
        /// Gets or sets the rich text mode.
        /// </summary>
        /// <value>
        /// The rich text mode.
        /// </value>
        public RichTextMode RichTextMode { get; set; }
    }
}

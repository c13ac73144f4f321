namespace Cyrenex.SPMigrator.Connectors.Models
{
    /// <summary>
    /// Site descriptor. SiteTemplateId is kept as a string, not a number.
    /// </summary>
    public class DSSSite
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }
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
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the site template identifier.
        /// </summary>
        /// <value>
        /// The site template identifier.
        /// </value>
        public string SiteTemplateId { get; set; }
    }
}

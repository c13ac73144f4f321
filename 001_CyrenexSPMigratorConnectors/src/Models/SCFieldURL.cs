namespace Cyrenex.SPMigrator.Connectors.Models
{

    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldURL
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldURL : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldURL"/> class.
        /// </summary>
        public SCFieldURL()
        {
            // DisplayFormat takes the enum's default value unless it is set.
            FieldTypeKind = FieldTypeKind.URL;
            FieldTypeAsString = "URL";
        }
        /// <summary>
        /// Gets or sets the display format.
        /// </summary>
        /// <value>
        /// The display format.
        /// </value>
        public UrlFieldFormatType DisplayFormat { get; set; }
    }
}

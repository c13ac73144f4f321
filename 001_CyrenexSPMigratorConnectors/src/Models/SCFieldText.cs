namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;

    /// <summary>
    /// SCFieldText
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldText : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldText"/> class.
        /// </summary>
        public SCFieldText()
        {
            // MaxLength defaults to 0 when the source gives no value.
            FieldTypeKind = FieldTypeKind.Text;
            FieldTypeAsString = "Text";
        }
        /// <summary>
        /// Gets or sets the length of the maximum.
        /// </summary>
        /// <value>
        /// The length of the maximum.
        /// </value>
        public int MaxLength { get; set; }
    }
}

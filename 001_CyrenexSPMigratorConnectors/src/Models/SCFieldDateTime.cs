namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint; 
    
    /// <summary>
    /// SCFieldDateTime
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldDateTime:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldDateTime"/> class.
        /// </summary>
        public SCFieldDateTime()
        {
            // Format and FriendlyDisplayFormat take their enums' default values unless they are
            // set.
            FieldTypeKind = FieldTypeKind.DateTime;
            FieldTypeAsString = "DateTime";
        }
        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        public DateTimeFormat Format  { get; set; }

        /// <summary>
        /// Gets or sets the default formula.
        /// </summary>
        /// <value>
        /// The default formula.
        /// </value>
        public string DefaultFormula { get; set; }
        /// <summary>
        /// Gets or sets the display format of the friendly.
        /// </summary>
        /// <value>
        /// The display format of the friendly.
        /// </value>
        public DateTimeFieldFriendlyFormatType FriendlyDisplayFormat { get; set; }
    }
}

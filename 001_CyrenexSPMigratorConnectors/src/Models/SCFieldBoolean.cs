namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldBoolean
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldBoolean:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldBoolean"/> class.
        /// </summary>
        public SCFieldBoolean()
        {
            // Both the kind and the string name are fixed at construction. Only a caller that
            // assigns them afterwards can change them.
            FieldTypeKind = FieldTypeKind.Boolean;
            FieldTypeAsString = "Boolean";
        }
        
        /// <summary>
        /// Gets or sets the jump to yes field.
        /// </summary>
        /// <value>
        /// The jump to yes field.
        /// </value>
        public string JumpToYesField { get; set; }
        /// <summary>
        /// Gets or sets the jump to no field.
        /// </summary>
        /// <value>
        /// The jump to no field.
        /// </value>
        public string JumpToNoField { get; set; }
    }
}

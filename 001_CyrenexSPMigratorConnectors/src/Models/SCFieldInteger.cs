namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldInteger
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldInteger : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldInteger"/> class.
        /// </summary>
        public SCFieldInteger()
        {
            // Only the kind is set. There are no range settings, unlike SCFieldNumber.
            FieldTypeKind = FieldTypeKind.Integer;
            FieldTypeAsString = "Integer";
        }
    }
}

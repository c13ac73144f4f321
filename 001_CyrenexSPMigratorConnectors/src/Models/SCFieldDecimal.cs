namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldDecimal
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldDecimal : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldDecimal"/> class.
        /// </summary>
        public SCFieldDecimal()
        {
            // Only the kind is set. No precision settings are kept for this type.
            FieldTypeKind = FieldTypeKind.Decimal;
            FieldTypeAsString = "Decimal";
        }
    }
}

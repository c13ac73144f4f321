namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldOverbook
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldOverbook : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldOverbook"/> class.
        /// </summary>
        public SCFieldOverbook()
        {
            // Marked Invalid, so the type is known only by its string name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "Overbook";
        }
    }
}

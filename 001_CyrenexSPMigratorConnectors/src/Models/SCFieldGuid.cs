namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;

    /// <summary>
    /// SCFieldGuid
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldGuid : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldGuid"/> class.
        /// </summary>
        public SCFieldGuid()
        {
            // A plain Guid column with no extra settings.
            FieldTypeKind = FieldTypeKind.Guid;
            FieldTypeAsString = "Guid";
        }
    }
}

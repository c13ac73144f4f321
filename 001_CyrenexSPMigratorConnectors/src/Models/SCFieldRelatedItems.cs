namespace Cyrenex.SPMigrator.Connectors.Models
{   
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldRelatedItems
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldRelatedItems : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldRelatedItems"/> class.
        /// </summary>
        public SCFieldRelatedItems()
        {
            // Marked Invalid, so the type is known only by its string name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "RelatedItems";
        }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    using SKModels.SharePoint;

    /// <summary>
    /// SCFieldFacilities
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldLookup" />
    public class SCFieldFacilities : SCFieldLookup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldFacilities"/> class.
        /// </summary>
        public SCFieldFacilities()
        {
            // Overrides the base lookup string. The kind stays Lookup, so only FieldTypeAsString
            // tells this type apart from a plain lookup.
            FieldTypeKind = FieldTypeKind.Lookup;
            FieldTypeAsString = "Facilities";
        }
    }
}

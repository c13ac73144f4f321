namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldFreeBusy
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldFreeBusy : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldFreeBusy"/> class.
        /// </summary>
        public SCFieldFreeBusy()
        {
            // No matching destination kind exists. FieldTypeAsString holds the type name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "FreeBusy";
        }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldLikes
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldLikes:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldLikes"/> class.
        /// </summary>
        public SCFieldLikes()
        {
            // Marked Invalid, so the type is known only by its string name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "Likes";
        }
    }
}

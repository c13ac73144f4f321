namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPublishingHtml
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldPublishing" />
    public class SCFieldPublishingHtml:SCFieldPublishing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPublishingHtml"/> class.
        /// </summary>
        public SCFieldPublishingHtml()
        {
            // The kind is Invalid, so the "HTML" string is the only thing that marks this type.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "HTML";
        }
    }
}

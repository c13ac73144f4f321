namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPublishingSummaryLink
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldPublishing" />
    public class SCFieldPublishingSummaryLink : SCFieldPublishing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPublishingSummaryLink"/> class.
        /// </summary>
        public SCFieldPublishingSummaryLink()
        {
            // The kind is Invalid. The type string "SummaryLinks" is plural, unlike the class
            // name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "SummaryLinks";
        }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPublishingLink
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldPublishing" />
    public class SCFieldPublishingLink : SCFieldPublishing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPublishingLink"/> class.
        /// </summary>
        public SCFieldPublishingLink()
        {
            // Unlike the other publishing types, this one maps to a real kind.
            FieldTypeKind = FieldTypeKind.PublishingLink;
            FieldTypeAsString = "Link";
        }
    }
}

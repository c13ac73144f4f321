namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPublishingRichMedia
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldPublishing" />
    public class SCFieldPublishingRichMedia : SCFieldPublishing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPublishingRichMedia"/> class.
        /// </summary>
        public SCFieldPublishingRichMedia()
        {
            // The type string is "MediaFieldType", not the class name, so match on this exact
            // value.
            FieldTypeKind = FieldTypeKind.PublishingRichMedia;
            FieldTypeAsString = "MediaFieldType";
        }
    }
}

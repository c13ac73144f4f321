namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;

    /// <summary>
    /// SCFieldPublishingImage
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFieldPublishing" />
    public class SCFieldPublishingImage : SCFieldPublishing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPublishingImage"/> class.
        /// </summary>
        public SCFieldPublishingImage()
        {
            // The kind is Invalid, so the "Image" string is the only thing that marks this type.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "Image";
        }
    }
}

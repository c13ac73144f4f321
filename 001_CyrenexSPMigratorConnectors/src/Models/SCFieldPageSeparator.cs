namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldPageSeparator
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldPageSeparator : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldPageSeparator"/> class.
        /// </summary>
        public SCFieldPageSeparator()
        {
            // Has a real destination kind, not Invalid.
            FieldTypeKind = FieldTypeKind.PageSeparator;
            FieldTypeAsString = "PageSeparator";
        }
    }
}

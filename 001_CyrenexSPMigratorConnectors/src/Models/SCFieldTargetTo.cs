namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldTargetTo
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldTargetTo:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldTargetTo"/> class.
        /// </summary>
        public SCFieldTargetTo()
        {
            // The three Allow flags default to false unless they are copied from the source.
            FieldTypeKind = FieldTypeKind.TargetTo;
            FieldTypeAsString = "TargetTo";
        }
        /// <summary>
        /// Gets or sets a value indicating whether [allow global audience].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow global audience]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowGlobalAudience { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [allow distribution list].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow distribution list]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowDistributionList { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [allow share point group].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow share point group]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowSharePointGroup { get; set; }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;

    /// <summary>
    /// SCFieldRatingCount
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldRatingCount : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldRatingCount"/> class.
        /// </summary>
        public SCFieldRatingCount()
        {
            // Marked Invalid. MaxValue, MinValue and Decimals are null when the source does not
            // define them.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "RatingCount";
        }
        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public double? MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public double? MinValue { get; set; }

        /// <summary>
        /// Gets or sets the decimals.
        /// </summary>
        /// <value>
        /// The decimals.
        /// </value>
        public int? Decimals { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is percentage.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is percentage; otherwise, <c>false</c>.
        /// </value>
        public bool IsPercentage { get; set; }
    }
}

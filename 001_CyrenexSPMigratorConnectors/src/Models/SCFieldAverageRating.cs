namespace Cyrenex.SPMigrator.Connectors.Models
{
 
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldAverageRating
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldAverageRating : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldAverageRating"/> class.
        /// </summary>
        public SCFieldAverageRating()
        {
            // The destination enum has no matching kind, so it is marked Invalid.
            // FieldTypeAsString carries the real type name.
            FieldTypeKind = FieldTypeKind.Invalid;
            FieldTypeAsString = "AverageRating";
        }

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
    }
}

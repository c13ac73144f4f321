namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    
    /// <summary>
    /// SCFieldNumber
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldNumber : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldNumber"/> class.
        /// </summary>
        public SCFieldNumber()
        {
            // Nullable bounds and decimals mean "not set". A zero value is a real setting.
            FieldTypeKind = FieldTypeKind.Number;
            FieldTypeAsString = "Number";
        }

        /// <summary>
        /// Gets or sets the decimals.
        /// </summary>
        /// <value>
        /// The decimals.
        /// </value>
        public int? Decimals { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show as percentage].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show as percentage]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAsPercentage { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public double? MaximumValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public double? MinimumValue { get; set; }

        /// <summary>
        /// Gets or sets the default formula.
        /// </summary>
        /// <value>
        /// The default formula.
        /// </value>
        public string DefaultFormula { get; set; }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    using SKModels.SharePoint;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    /// SCFieldCurrency
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldCurrency:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldCurrency"/> class.
        /// </summary>
        public SCFieldCurrency()
        {
            // The culture defaults to invariant, and being XmlIgnore it does not survive
            // serialization.
            FieldTypeKind = FieldTypeKind.Currency;
            Culture = CultureInfo.InvariantCulture;
            FieldTypeAsString = "Currency";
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
        /// Gets or sets the culture.
        /// </summary>
        /// <value>
        /// The culture.
        /// </value>
        [XmlIgnore]
        public CultureInfo Culture { get; set; }
        /// <summary>
        /// Gets or sets the decimals.
        /// </summary>
        /// <value>
        /// The decimals.
        /// </value>
        public int? Decimals { get; set; }

        /// <summary>
        /// Gets or sets the default formula.
        /// </summary>
        /// <value>
        /// The default formula.
        /// </value>
        public string DefaultFormula { get; set; }
    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    using SKModels.SharePoint.FieldValues;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    /// SCFieldCalculated
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldCalculated : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldCalculated"/> class.
        /// </summary>
        public SCFieldCalculated()
        {
            // The culture defaults to invariant. Culture is marked XmlIgnore, so after
            // deserialization the constructor default applies again, not the source culture.
            FieldTypeAsString = "Calculated";
            FieldTypeKind = FieldTypeKind.Calculated;
            // Created empty here. FieldLinks is marked XmlIgnore, so it is rebuilt rather than
            // restored from XML.
            FieldLinks = new List<SKFieldLinkValue>();
            Culture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>
        /// The culture.
        /// </value>
        [XmlIgnore]
        public CultureInfo Culture { get; set; }
        /// <summary>
        /// Gets or sets the date format.
        /// </summary>
        /// <value>
        /// The date format.
        /// </value>
        public DateTimeFieldFormatType DateFormat { get; set; }

        /// <summary>
        /// Gets or sets the field links.
        /// </summary>
        /// <value>
        /// The field links.
        /// </value>
        [XmlIgnore]
        public IList<SKFieldLinkValue> FieldLinks { get; set; }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>
        /// The formula.
        /// </value>
        public string Formula { get; set; }

        /// <summary>
        /// Gets or sets the formula display names.
        /// </summary>
        /// <value>
        /// The formula display names.
        /// </value>
        public string FormulaDisplayNames { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [shown as percentage].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [shown as percentage]; otherwise, <c>false</c>.
        /// </value>
        public bool ShownAsPercentage { get; set; }

        /// <summary>
        /// Gets or sets the number of decimal places.
        /// </summary>
        /// <value>
        /// The number of decimal places.
        /// </value>
        public int? NumberOfDecimalPlaces { get; set; }

        /// <summary>
        /// Gets or sets the type of the output data.
        /// </summary>
        /// <value>
        /// The type of the output data.
        /// </value>
        public FieldTypeKind OutputDataType { get; set; }
    }
}

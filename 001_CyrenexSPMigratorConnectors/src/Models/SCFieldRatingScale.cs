namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    /// <summary>
    /// SCFieldRatingScale
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldRatingScale : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldRatingScale"/> class.
        /// </summary>
        public SCFieldRatingScale()
        {
            // The kind and type string are GridChoice, not the class name. Choices is XmlIgnore
            // and starts out null.
            FieldTypeKind = FieldTypeKind.GridChoice;
            FieldTypeAsString = "GridChoice";
        }
        
        /// <summary>
        /// Gets or sets the grid end number.
        /// </summary>
        /// <value>
        /// The grid end number.
        /// </value>
        public int GridEndNumber { get; set; }

        /// <summary>
        /// Gets or sets the choices.
        /// </summary>
        /// <value>
        /// The choices.
        /// </value>
        [XmlIgnore]
        public IList<string> Choices { get; set; }
        /// <summary>
        /// Gets or sets the grid text range low.
        /// </summary>
        /// <value>
        /// The grid text range low.
        /// </value>
        public string GridTextRangeLow { get; set; }

        /// <summary>
        /// Gets or sets the grid start number.
        /// </summary>
        /// <value>
        /// The grid start number.
        /// </value>
        public int GridStartNumber { get; set; }
        /// <summary>
        /// Gets or sets the grid text range average.
        /// </summary>
        /// <value>
        /// The grid text range average.
        /// </value>
        public string GridTextRangeAverage { get; set; }
        /// <summary>
        /// Gets or sets the grid text range high.
        /// </summary>
        /// <value>
        /// The grid text range high.
        /// </value>
        public string GridTextRangeHigh { get; set; }
        /// <summary>
        /// Gets or sets the n/a option text.
        /// </summary>
        /// <value>
        /// The n/a option text.
        /// </value>
        public string GridNAOptionText { get; set; }
    }
}

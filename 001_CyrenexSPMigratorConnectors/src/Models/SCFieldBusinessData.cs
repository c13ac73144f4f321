namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldBusinessData
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldBusinessData:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldBusinessData"/> class.
        /// </summary>
        public SCFieldBusinessData()
        {
            // The secondary name lists start as empty strings, never null, so code that joins or
            // splits them needs no null check on a new instance.
            FieldTypeKind = FieldTypeKind.BusinessData;

            SecondaryFieldBdcNames = string.Empty;
            SecondaryFieldWssNames = string.Empty;
            FieldTypeAsString = "BusinessData";
        }
        
        /// <summary>
        /// Gets or sets the system instance.
        /// </summary>
        /// <value>
        /// The system instance.
        /// </value>
        public string SystemInstance { get; set; }
        /// <summary>
        /// Gets or sets the entity namespace.
        /// </summary>
        /// <value>
        /// The entity namespace.
        /// </value>
        public string EntityNamespace { get; set; }
        /// <summary>
        /// Gets or sets the secondary field BDC names.
        /// </summary>
        /// <value>
        /// The secondary field BDC names.
        /// </value>
        public string SecondaryFieldBdcNames { get; set; }
        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        /// <value>
        /// The name of the entity.
        /// </value>
        public string EntityName { get; set; }
        /// <summary>
        /// Gets or sets the secondary field WSS names.
        /// </summary>
        /// <value>
        /// The secondary field WSS names.
        /// </value>
        public string SecondaryFieldWssNames { get; set; }
        /// <summary>
        /// Gets or sets the name of the related field.
        /// </summary>
        /// <value>
        /// The name of the related field.
        /// </value>
        public string RelatedFieldName { get; set; }

    }
}

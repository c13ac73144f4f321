namespace Cyrenex.SPMigrator.Connectors.Models
{
   
    using SKModels.SharePoint;
    using System;

    /// <summary>
    /// SCFieldLookup
    /// </summary>
    public class SCFieldLookup:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldLookup"/> class.
        /// </summary>
        public SCFieldLookup()
        {
            // The base constructor runs first, and these assignments then give the kind.
            // Subclasses such as SCFieldFacilities override them again in their own constructors.
            FieldTypeKind = FieldTypeKind.Lookup;
            FieldTypeAsString = "Lookup";
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is allowing unlimited length in doc lib.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is allowing unlimited length in doc lib; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllowingUnlimitedLengthInDocLib { get; set; }

        /// <summary>
        /// Gets or sets the lookup field.
        /// </summary>
        /// <value>
        /// The lookup field.
        /// </value>
        public string LookupField { get; set; }

        /// <summary>
        /// Gets or sets the lookup field data type.
        /// </summary>
        /// <value>
        /// The lookup field data type.
        /// </value>
        public FieldTypeKind? LookupFieldDataType { get; set; }

        /// <summary>
        /// Gets or sets the reference field.
        /// </summary>
        /// <value>
        /// The reference field.
        /// </value>
        public string FieldRef { get; set; }

        /// <summary>
        /// Gets or sets the lookup list.
        /// </summary>
        /// <value>
        /// The lookup list.
        /// </value>
        public string LookupList { get; set; }

        /// <summary>
        /// Gets or sets the lookup web id.
        /// </summary>
        /// <value>
        /// The lookup web id.
        /// </value>
        public Guid? LookupWebId { get; set; }

        /// <summary>
        /// Gets or sets the delete behavior.
        /// </summary>
        /// <value>
        /// The delete behavior.
        /// </value>
        public string RelationshipDeleteBehavior { set; get; }
    }
}

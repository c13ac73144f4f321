using System.Xml.Serialization;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Connectors.Models
{
    /// <summary>
    /// Base type for every column kind. Each subclass sets FieldTypeKind and FieldTypeAsString in
    /// its constructor. Several kinds use FieldTypeKind.Invalid, so FieldTypeAsString is the value
    /// that tells them apart.
    /// </summary>
    public class SCField
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// FieldTypeKind alone is not unique per subclass, because Lookup and Facilities share
        /// Lookup and many kinds share Invalid. Compare FieldTypeAsString when the exact kind
        /// matters.
        /// </summary>
        public FieldTypeKind FieldTypeKind { get; set; }
        public string FieldTypeAsString { get; set; }
        /// <summary>
        /// A back reference to the owning list. Keep it acyclic if the field is XML-serialized,
        /// since a list that pointed back to its fields would recurse.
        /// </summary>
        public SCListOrLibrary List { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public string StaticName { get; set; }
        public bool ReadOnlyField { get; set; }
        public bool Required { get; set; }
        public bool EnforceUniqueValues { get; set; }
        public bool FromBaseType { get; set; }
        public bool Sealed { get; set; }
        public bool Indexed { get; set; }
        /// <summary>
        /// Nullable so that "not set on the source" stays distinct from false. A null value is left
        /// out of the XML output.
        /// </summary>
        public bool? Sortable { get; set; }
        public bool IsUnknownType { get; set; }
        public bool? AllowMultipleValues { get; set; }
        /// <summary>
        /// The form visibility flags and the members below marked XmlIgnore exist only in memory.
        /// They are lost after an XML round trip.
        /// </summary>
        [XmlIgnore]
        public bool? ShowInNewForm { get; set; }
        [XmlIgnore]
        public bool? ShowInDisplayForm { get; set; }
        [XmlIgnore]
        public bool? ShowInEditForm { get; set; }

        /// <summary>
        /// Kept as the raw string form, with no parsing or culture handling here.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Bdc field attribute
        /// </summary>
        [XmlIgnore]
        public string BdcField { get; set; }

        /// <summary>
        /// The information path node
        /// </summary>
        [XmlIgnore]
        public string InfoPathNode { get; set; }

        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string JumpTo { get; set; }
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string PITarget { get; set; }
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string PIAttribute { get; set; }
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string PrimaryPIAttribute { get; set; }
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string PrimaryPITarget { get; set; }
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public string XName { get; set; } //Associate Info Path - Form Field
        /// <summary>
        /// Used for associating info path
        /// </summary>
        [XmlIgnore]
        public bool IsAssociatedWithInfoPathDocument { get; set; }

        /// <summary>
        /// THE VALIDATION INFO
        /// </summary>
        [XmlIgnore]
        public SKFieldValidationInfo ValidationInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the hidden state can be toggled.
        /// </summary>
        [XmlIgnore]
        public bool CanToggleHidden { get; set; }

        /// <summary>
        ///  the destination list create function won't copy column if dest and source lists are both OOTB, as the
        /// originate column has been created. This flag inforce copy regardalss 
        /// </summary>
        [XmlIgnore]
        public bool CopyAlways { get; set; }

        /// <summary>
        /// Stores the source Field ID.
        /// </summary>
        [XmlIgnore]
        public string SourceID { get; set; }


    }
}

namespace Cyrenex.SPMigrator.Connectors.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using SKModels.SharePoint;
    using SKModels.SharePoint.FieldValues;

    /// <summary>
    /// SCFieldChoice
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldChoice: SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldChoice"/> class.
        /// </summary>
        public SCFieldChoice()
        {
            // ChoicesJumpTo is not initialized and stays null until it is assigned. Check it for
            // null before you enumerate it.
            FieldTypeAsString = "Choice";
            FieldTypeKind = FieldTypeKind.Choice;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow fill in choices].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow fill in choices]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowFillInChoices { get; set; }

        /// <summary>
        /// Gets or sets the choices jump to.
        /// </summary>
        /// <value>
        /// The choices jump to.
        /// </value>
        [XmlIgnore]
        public IList<SKChoiceValue> ChoicesJumpTo { get; set; }

        /// <summary>
        /// Gets or sets the edit format.
        /// </summary>
        /// <value>
        /// The edit format.
        /// </value>
        public ChoiceFormatType EditFormat { get; set; }
    }
}

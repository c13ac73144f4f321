namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    using SKModels.SharePoint.FieldValues;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// SCFieldComputed
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldComputed:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldComputed"/> class.
        /// </summary>
        public SCFieldComputed()
        {
            // FieldLinks starts as an empty list. It is not serialized, so it must be filled again
            // after deserialization.
            FieldTypeKind = FieldTypeKind.Computed;
            FieldLinks = new List<SKFieldLinkValue>();
            FieldTypeAsString = "Computed";
        }
        
        /// <summary>
        /// Gets or sets the class information.
        /// </summary>
        /// <value>
        /// The class information.
        /// </value>
        public string ClassInfo { get; set; }

        /// <summary>
        /// Gets or sets the authoring information.
        /// </summary>
        /// <value>
        /// The authoring information.
        /// </value>
        public string AuthoringInfo { get; set; }
        /// <summary>
        /// Gets or sets the display name source field.
        /// </summary>
        /// <value>
        /// The display name source field.
        /// </value>
        public string DisplayNameSrcField { get; set; }
        /// <summary>
        /// Gets or sets the list item menu allowed.
        /// </summary>
        /// <value>
        /// The list item menu allowed.
        /// </value>
        public string ListItemMenuAllowed { get; set; }
        /// <summary>
        /// Gets or sets the link to item allowed.
        /// </summary>
        /// <value>
        /// The link to item allowed.
        /// </value>
        public string LinkToItemAllowed { get; set; }
        /// <summary>
        /// Gets or sets the display pattern.
        /// </summary>
        /// <value>
        /// The display pattern.
        /// </value>
        public string DisplayPattern { get; set; }
        /// <summary>
        /// Gets or sets the field links.
        /// </summary>
        /// <value>
        /// The field links.
        /// </value>
        [XmlIgnore]
        public IList<SKFieldLinkValue> FieldLinks { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [refers to field links by title].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [refers to field links by title]; otherwise, <c>false</c>.
        /// </value>
        public bool RefersToFieldLinksByTitle { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [render XML using pattern].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [render XML using pattern]; otherwise, <c>false</c>.
        /// </value>
        public bool RenderXmlUsingPattern { get; set; }
    }
}

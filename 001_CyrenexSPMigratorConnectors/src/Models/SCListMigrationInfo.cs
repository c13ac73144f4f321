namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels;
    using SKModels.SharePoint;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// SCListMigrationInfo 
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.SKModels.SharePoint.SKMigrationProperties" />
    public class SCListMigrationInfo : SCMigrationProperties   
    {
        /// <summary>
        /// Gets or sets the source list.
        /// </summary>
        /// <value>
        /// The source list.
        /// </value>
        public SKListOrLibrary SrcList { get; set; }
        /// <summary>
        /// Gets or sets the destination list.
        /// </summary>
        /// <value>
        /// The destination list.
        /// </value>
        public SKListOrLibrary DestList { get; set; }
        /// <summary>
        /// Gets or sets the source list fields.
        /// </summary>
        /// <value>
        /// The source list fields.
        /// </value>
        public List<SCField> SrcListFields { get; set; }
        /// <summary>
        /// Gets or sets the destination list fields.
        /// </summary>
        /// <value>
        /// The destination list fields.
        /// </value>
        public List<SKField> DestListFields { get; set; }
        /// <summary>
        /// Gets or sets the source list contenttypes.
        /// </summary>
        /// <value>
        /// The source list contenttypes.
        /// </value>
        public List<SCContentType> SrcListContenttypes { get; set; }
        /// <summary>
        /// Gets or sets the destination list content types.
        /// </summary>
        /// <value>
        /// The destination list content types.
        /// </value>
        public List<SKContentType> DestListContentTypes { get; set; }
        /// <summary>
        /// Gets or sets the source list views.
        /// </summary>
        /// <value>
        /// The source list views.
        /// </value>
        public List<XmlNode> SrcListViews { get; set; }
        /// <summary>
        /// Gets or sets the destination list views.
        /// </summary>
        /// <value>
        /// The destination list views.
        /// </value>
        public List<XmlNode> DestListViews { get; set; }
        /// <summary>
        /// Gets or sets the source list forms.
        /// </summary>
        /// <value>
        /// The source list forms.
        /// </value>
        public List<XmlNode> SrcListForms { get; set; }
        /// <summary>
        /// Gets or sets the destination list forms.
        /// </summary>
        /// <value>
        /// The destination list forms.
        /// </value>
        public List<XmlNode> DestListForms { get; set; }
    }
}

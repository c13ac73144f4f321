namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels;
    using SKModels.SharePoint;
    using System;
    using System.Collections.Generic;

    /// <seealso cref="System.ICloneable" />
    public class SCMigrationProperties :  ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCMigrationProperties"/> class.
        /// </summary>
        public SCMigrationProperties()
        {
            // The four site-level lists start empty. The web and field-type lists are left null
            // until they are assigned.
            SrcSiteColumns = new List<SCField>();
            DestSiteColumns = new List<SKField>();
            SrcSiteContenttypes = new List<SCContentType>();
            DestSiteContenttypes = new List<SKContentTypeBase>();
        }

        /// <summary>
        /// The site col parameters
        /// </summary>
        public SiteColParams SiteColParams;

        /// <summary>
        /// Gets or sets the srcsiteurl.
        /// </summary>
        /// <value>
        /// The srcsiteurl.
        /// </value>
        public string Srcsiteurl { get; set; }
        /// <summary>
        /// Gets or sets the destsiteurl.
        /// </summary>
        /// <value>
        /// The destsiteurl.
        /// </value>
        public string Destsiteurl { get; set; }
        /// <summary>
        /// Gets or sets the source site columns.
        /// </summary>
        /// <value>
        /// The source site columns.
        /// </value>
        public List<SCField> SrcSiteColumns { get; set; }
        /// <summary>
        /// Gets or sets the destination site columns.
        /// </summary>
        /// <value>
        /// The destination site columns.
        /// </value>
        public List<SKField> DestSiteColumns { get; set; }
        /// <summary>
        /// Gets or sets the source site contenttypes.
        /// </summary>
        /// <value>
        /// The source site contenttypes.
        /// </value>
        public List<SCContentType> SrcSiteContenttypes { get; set; }
        /// <summary>
        /// Gets or sets the destination site contenttypes.
        /// </summary>
        /// <value>
        /// The destination site contenttypes.
        /// </value>
        public List<SKContentTypeBase> DestSiteContenttypes { get; set; }

        /// <summary>
        /// Gets or sets the source accessable webs.
        /// </summary>
        /// <value>
        /// The source accessable webs.
        /// </value>
        public List<SKWeb1> SrcAccessableWebs { get; set; }

        /// <summary>
        /// Gets or sets the destination accessable webs.
        /// </summary>
        /// <value>
        /// The destination accessable webs.
        /// </value>
        public List<SKWeb1> DestAccessableWebs { get; set; }

        /// <summary>
        /// Gets or sets the source field types.
        /// </summary>
        /// <value>
        /// The source field types.
        /// </value>
        public List<SKFieldType> SrcFieldTypes { get; set; }
        /// <summary>
        /// Gets or sets the destination field types.
        /// </summary>
        /// <value>
        /// The destination field types.
        /// </value>
        public List<SKFieldType> DestFieldTypes { get; set; }

        /// <summary>
        /// Gets or sets the permission levels web URL.
        /// </summary>
        /// <value>
        /// The permission levels web URL.
        /// </value>
        public string PermissionLevelsSiteUrl { get; set; }
 
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Shallow copy all reference types (strings and immutable things are fine)
            return this.MemberwiseClone();
        }

    }
}

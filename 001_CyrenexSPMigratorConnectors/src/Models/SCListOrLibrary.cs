namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels;
    using System;

    /// <summary>
    /// List or library metadata from the source. TemplateFeatureId defaults to Guid.Empty and
    /// TemplateID to 0 when they are not set.
    /// </summary>
    public class SCListOrLibrary
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the absolute URL.
        /// </summary>
        /// <value>
        /// The absolute URL.
        /// </value>
        public string AbsoluteUrl { get; set; }
        /// <summary>
        /// Gets or sets the site URL.
        /// </summary>
        /// <value>
        /// The site URL.
        /// </value>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the type of the base.
        /// </summary>
        /// <value>
        /// The type of the base.
        /// </value>
        public BaseType BaseType { get; set; }
        /// <summary>
        /// Gets or sets the template feature identifier.
        /// </summary>
        /// <value>
        /// The template feature identifier.
        /// </value>
        public Guid TemplateFeatureId { get; set; }
        /// <summary>
        /// Gets or sets the template ID.
        /// </summary>
        /// <value>
        /// The template ID.
        /// </value>
        public int TemplateID { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable versioning].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable versioning]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableVersioning { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable minor versions].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable minor versions]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableMinorVersions { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable attachments].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable attachments]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableAttachments { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable folder creation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable folder creation]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableFolderCreation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [content types enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [content types enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ContentTypesEnabled { get; set; }
    }
}

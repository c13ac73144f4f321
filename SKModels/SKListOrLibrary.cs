using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A SharePoint list or library of the destination, as the migrators read it.
    /// </summary>
    public class SKListOrLibrary
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string AbsoluteUrl { get; set; }
        public string SiteUrl { get; set; }
        public string DefaultViewUrl { get; set; }
        public BaseType BaseType { get; set; }
        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }
        public bool EnableModeration { get; set; }
        public bool ForceCheckout { get; set; }
        public SharePointSiteObject SPSiteObject { get; set; }
        public int ItemCount { get; set; }
        /// <summary>The list's internal (URL) name, its list template number and description.</summary>
        public string InternalName { get; set; }
        public int TemplateID { get; set; }
        public string Description { get; set; }
        /// <summary>The locale id of the list's web (0 when unknown).</summary>
        public int Locale { get; set; }
    }
}

using System;

namespace Cyrenex.SPMigrator.SKModels.Inventory
{
    /// <summary>One row of a SharePoint inventory: a web or a list found, with what it holds.</summary>
    public class SPInventoryItem
    {
        /// <summary>The inventory report the row belongs to.</summary>
        public Guid? SessionId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string SiteUrl { get; set; }
        public SharePointSiteObject SPObject { get; set; }
        /// <summary>A list's items (folders and files included); a web's lists.</summary>
        public int ItemCount { get; set; }
        /// <summary>A library's file bytes; a web's, those of its libraries.</summary>
        public double Size { get; set; }
        public bool HasUniquePermissions { get; set; }
        public ItemMigrationStatus Status { get; set; }
        public string Details { get; set; }
    }
}

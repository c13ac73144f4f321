using System;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site collection of the tenant as a data-collection job last read it.</summary>
    public class SPO365TenantSite : SP13Site
    {
        /// <summary>Bytes held by the files of all its libraries.</summary>
        public long StorageUsed { get; set; }
        public int WebsCount { get; set; }
        public DateTime LastSyncDate { get; set; }
        /// <summary>The site's (root web's) title and description.</summary>
        public string WebTitle { get; set; }
        public string Description { get; set; }
        /// <summary>The web template, e.g. "STS#3" or "GROUP#0".</summary>
        public string Template { get; set; }
        /// <summary>The site's (root web's) language (LCID, e.g. 1033).</summary>
        public int Language { get; set; }
        public SMUser CreatedBy { get; set; }
        public DateTime TimeCreated { get; set; }
        /// <summary>Bytes used.</summary>
        public long StorageUsage { get; set; }
        /// <summary>The storage quota and its warning level, in megabytes; the share of the quota used, in percent.</summary>
        public long Storage { get; set; }
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
        public double StoragePercentageUsed { get; set; }
        public SharingCapabilities SharingCapability { get; set; }
        public bool ExternalSharing { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
        public bool IsGroupConnected { get; set; }
        public int ListsCount { get; set; }
        public int LibraryCount { get; set; }
        public int ItemsCount { get; set; }
        public int FilesCount { get; set; }
        /// <summary>How deep the webs nest below the root web (0 for a site without sub sites).</summary>
        public int DepthCount { get; set; }
        public int ExternalUsers { get; set; }
        public int OrphanUsers { get; set; }
        public int FileViewedOrEdited { get; set; }
        public int PageViews { get; set; }
        public int PagesVisited { get; set; }
        public DateTime LastContentModifiedDate { get; set; }
        public DateTime LastActivityOn { get; set; }
    }
}

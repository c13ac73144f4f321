using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// One list or library as the list/library analytics report it: where it sits (web and
    /// site), its template, settings and totals, and when its items last changed.
    /// </summary>
    public class SPListProperties : SecurityManager.SMResource
    {
        public Guid ListId { get; set; }
        public string WebTitle { get; set; }
        public string WebUrl { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public string Description { get; set; }
        public ListTemplateType BaseTemplate { get; set; }
        public BaseType BaseType { get; set; }
        public int ItemCount { get; set; }
        public int TotalFileCount { get; set; }
        public int TotalFolderCount { get; set; }
        /// <summary>Bytes held by the files.</summary>
        public long TotalSize { get; set; }
        /// <summary>Items that have permissions of their own.</summary>
        public int TotalUniqueItems { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
        public bool HasUniqueScopes { get; set; }
        public bool Hidden { get; set; }
        public bool IsApplicationList { get; set; }
        public bool IsCatalog { get; set; }
        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }
        public bool EnableModeration { get; set; }
        public bool EnableFolderCreation { get; set; }
        public bool EnableAttachments { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public SKDraftVisibilityType DraftVersionVisibility { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime LastItemModifiedDate { get; set; }
        public DateTime LastItemDeletedDate { get; set; }
    }
}

using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// The settings a content migration runs with: column mappings, permissions, existing-item behaviour.
    /// </summary>
    public class ContentMigrationTemplateMessage
    {
        /// <summary>The screen an options dialog answers with these settings.</summary>
        public System.Guid ViewModelId { get; set; }
        public ContentMigrationTemplate ContentMigrationTemplate { get; set; }
        public List<SKFieldMappingInfo> ColumnMappings { get; set; }
        public List<SKFieldMappingInfo> FileSystemColumnMappings { get; set; }
        /// <summary>Source column whose value tells whether an item already exists in the destination.</summary>
        public string BehaviourColumn { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
        public bool IsUniquePermissions { get; set; }
        public bool CanMigrateShortcuts { get; set; }
        /// <summary>Whether source columns the destination list lacks may be created there (the Alfresco copy dialog's choice).</summary>
        public bool CanCreateColumnInDestination { get; set; }
        /// <summary>Date range (inclusive, as text) that items of a cloud source must fall in, and which date is tested.</summary>
        public string FilterRangeStartDate { get; set; }
        public string FilterRangeEndDate { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public bool IsFilterByRangeEnabled { get; set; }
        public bool IsTurboEnabled { get; set; }
        public bool IsLimitEnabled { get; set; }
        public string CAMLQuery { get; set; }
        public AdvancedFilterType AdvancedFilterType { get; set; }
        public bool CanPreserveVersionNumbers { get; set; }
        public int Versions { get; set; }
        public bool CanIncludeMissingFolders { get; set; }
        public bool CanMigrateAssociatedTeam { get; set; }
        /// <summary>Each source content type with the destination content type its items take.</summary>
        public Common.XmlDictionary<SharePoint.SKContentTypeBase, SharePoint.SKContentTypeBase> ContentTypeMapping { get; set; }
        /// <summary>A pre-migration check also reports items with unsaved (checked out or draft) data.</summary>
        public bool IsCheckUnsavedData { get; set; }
        /// <summary>People and groups are mapped by the default (same name) mappings rather than saved ones.</summary>
        public bool IsDefaultUserOrGroupMappings { get; set; }
        /// <summary>A cloud source's sharing links (and those shared outside the organisation) become permissions; a Box link's password, and the group its people join.</summary>
        public bool CanConsiderSharingLinks { get; set; }
        public bool CanConsiderExternalSharingLinks { get; set; }
        public string SharingLinkDefaultPassword { get; set; }
        public SharePoint.SPGroupType SelectedBoxGroupType { get; set; }
    }
}

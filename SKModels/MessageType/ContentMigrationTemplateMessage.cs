using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// The settings a content migration runs with: column mappings, permissions, existing-item behaviour.
    /// </summary>
    public class ContentMigrationTemplateMessage
    {
        public ContentMigrationTemplate ContentMigrationTemplate { get; set; }
        public List<SKFieldMappingInfo> ColumnMappings { get; set; }
        public List<SKFieldMappingInfo> FileSystemColumnMappings { get; set; }
        /// <summary>Source column whose value tells whether an item already exists in the destination.</summary>
        public string BehaviourColumn { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
        public bool IsUniquePermissions { get; set; }
        public bool CanMigrateShortcuts { get; set; }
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
    }
}

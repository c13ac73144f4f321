using System;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// What an export of SharePoint content to the file system takes: the target folder, which
    /// objects go, how versions, metadata and long paths are handled, and the item filters.
    /// </summary>
    public class ExportOptions
    {
        /// <summary>The folder the export writes into.</summary>
        public string Target { get; set; }
        public bool CanMigrateLists { get; set; }
        public bool CanMigrateLibraries { get; set; }
        public bool CanMigrateSubWebs { get; set; }
        /// <summary>Sub-webs go beside their parent's folder instead of under "Sub Webs".</summary>
        public bool CanAllowFlattenHierarchy { get; set; }
        public bool IsPreserveMetaData { get; set; }
        public bool IsPreserveVersionHistory { get; set; }
        /// <summary>How many versions to keep ("0" for all).</summary>
        public string Versions { get; set; }
        public bool IsLimitEnabled { get; set; }
        /// <summary>The text that replaces characters a file system name can't hold.</summary>
        public string ReplaceWith { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; } = new SilentModeActionBehaviour();
        public bool CanIncludeMissingFolders { get; set; }
        public AdvancedFilterType AdvancedFilterType { get; set; }
        public bool IsFilterByRangeEnabled { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public DateTime FilterRangeStartDate { get; set; }
        public DateTime FilterRangeEndDate { get; set; }
        public string CAMLQuery { get; set; }
        /// <summary>Chosen items of one list are exported, rather than whole lists.</summary>
        public bool IsContent { get; set; }
        /// <summary>Where the metadata workbook of chosen items goes.</summary>
        public string MetaDataFilePath { get; set; }
        /// <summary>Paths longer than the file system limit are moved under LimitExceededPath.</summary>
        public bool IsLimit256 { get; set; }
        public string LimitExceededPath { get; set; }
        /// <summary>Large libraries are read in batches.</summary>
        public bool CanExportChunkwise { get; set; }
    }
}

using System;

namespace Cyrenex.SPMigrator.SKModels.PreMigration
{
    /// <summary>
    /// What a pre- or post-migration check looks at, as chosen in the pre-check option dialogs;
    /// the screen puts it on the migration configuration before the check runs.
    /// </summary>
    public class PreCheckConfiguration
    {
        /// <summary>The screen (tab) the dialog was opened from.</summary>
        public Guid ViewModelId { get; set; }

        public bool IsListContent { get; set; }
        public bool IsUniquePermissions { get; set; }
        public bool IsSubsites { get; set; }
        public bool IsWorkflow { get; set; }
        public bool IsListColumns { get; set; }
        public bool IsContenTypes { get; set; }
        public bool IsSiteColumns { get; set; }
        public bool IsSiteConentTypes { get; set; }
        public bool IsViewsEnabled { get; set; }
        public bool IsListSettingEnabled { get; set; }
        public bool IsItemVersionsEnabled { get; set; }
        public bool IsFolderVersionsEnabled { get; set; }

        public bool CheckExistance { get; set; }
        public bool CheckItemLvlPermissions { get; set; }
        public bool CheckItemMetadata { get; set; }
        public bool CheckUnsavedData { get; set; }
        public bool CheckWebFeatures { get; set; }

        public DependencyCopyLocation DependencyCopyLocation { get; set; }
        public DependencyWebCopyLocation WebDependencyLocation { get; set; }
        public string CustomLocationUrl { get; set; }

        /// <summary>Title and URL the copied list (or web) would get in the destination.</summary>
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public string SourceWebUrlName { get; set; }
        public string DestinationWebTitle { get; set; }

        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
    }
}

using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A SharePoint library or list chosen for a team, and what it becomes there.</summary>
    public class TeamLibraryItem
    {
        /// <summary>The source list or library.</summary>
        public SKListBase SKListBase { get; set; }
        /// <summary>The name it takes in the team (the channel's or library's name).</summary>
        public string CustomName { get; set; }
        public SPObjectMigrateAs SPObjectMigrateAs { get; set; }
        /// <summary>What a list (not a library) becomes.</summary>
        public SPListMigrateAs SPListMigrateAs { get; set; }
        /// <summary>The library's folders are flattened into one level.</summary>
        public bool IsMerge { get; set; }
        /// <summary>The existing channel it goes to, when one was picked.</summary>
        public SKChannel SelectedChannel { get; set; }
        /// <summary>The channel a library migrated as a folder goes into.</summary>
        public string ParentChannelName { get; set; }
        /// <summary>The channel named on the review step (quoted), or empty.</summary>
        public string ChannelName { get; set; }
        /// <summary>A list's item attachments are copied too.</summary>
        public bool IsListAttachmentsChecked { get; set; }
        /// <summary>The size of its files, as shown (e.g. "2.5 MB"), and their number.</summary>
        public string TotalSize { get; set; }
        public int FilesCount { get; set; }
        /// <summary>Why its target name can't be used (blocks the step), or a warning about it.</summary>
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
    }
}

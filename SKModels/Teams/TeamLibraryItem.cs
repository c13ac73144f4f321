namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A SharePoint library chosen for a team, and what it becomes there.</summary>
    public class TeamLibraryItem
    {
        /// <summary>The name it takes in the team (the channel's or library's name).</summary>
        public string CustomName { get; set; }
        public SPObjectMigrateAs SPObjectMigrateAs { get; set; }
        /// <summary>The library's folders are flattened into one level.</summary>
        public bool IsMerge { get; set; }
        /// <summary>The existing channel it goes to, when one was picked.</summary>
        public SKChannel SelectedChannel { get; set; }
        /// <summary>The channel a library migrated as a folder goes into.</summary>
        public string ParentChannelName { get; set; }
    }
}

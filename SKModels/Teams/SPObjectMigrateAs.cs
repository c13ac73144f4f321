namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>What a SharePoint library becomes in a team: a library of the team site, a channel, or files grouped into another channel.</summary>
    public enum SPObjectMigrateAs
    {
        Library,
        Channel,
        GroupedFiles,
        /// <summary>A folder inside an existing channel (ParentChannelName).</summary>
        Folder
    }
}

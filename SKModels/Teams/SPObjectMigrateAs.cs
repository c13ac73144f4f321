namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// What a SharePoint library becomes in a team: a library of the team site shown as a tab of a
    /// channel, a new channel, a folder inside an existing channel (ParentChannelName), or its files
    /// merged into the team's own library. The settings step offers the first four; the other names
    /// are the same choices under the names the migrators and the schedule history use.
    /// </summary>
    public enum SPObjectMigrateAs
    {
        MigrateToTab,
        CreateNewChannel,
        MigrateAsFolder,
        MergeToLibrary,
        // Aliases last, so Enum.GetValues lists each choice under its settings-step name first.
        Library = MigrateToTab,
        AS_SHAREPOINT_LIBRARY = MigrateToTab,
        Channel = CreateNewChannel,
        Folder = MigrateAsFolder,
        GroupedFiles = MergeToLibrary
    }
}

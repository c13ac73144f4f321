namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// What a SharePoint list becomes in a team: a tab of a channel, a list among the team site's
    /// contents, or its items merged into a list of the same name that the team site already holds.
    /// </summary>
    public enum SPListMigrateAs
    {
        Tab,
        SiteContent,
        MergeToList
    }
}

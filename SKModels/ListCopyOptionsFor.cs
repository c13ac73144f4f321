namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What a copy-options (or pre-check options) dialog was opened for; the dialog hands it back
    /// unchanged so the screen knows which selection to go on with.
    /// </summary>
    public enum ListCopyOptionsFor
    {
        List,
        SingleList,
        ListItem,
        Web,
        Site,
        SubWebLists,
        Libraries,
        Column,
        SiteColumn,
        SiteOrListColumn,
        ContentType,
        SiteOrListContentType,
        Workflow,
        WorkFlow,
        Resource,
        Resources,
        ResourceFromList
    }
}

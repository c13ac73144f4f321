namespace Cyrenex.SPMigrator.SKModels.Office365API
{
    /// <summary>
    /// Kind of SharePoint / Office 365 object a governance report or filter is about.
    /// </summary>
    public enum SPItemType
    {
        Site,
        Web,
        Library,
        List,
        User,
        Group,
        ContentType,
        SiteColumn,
        Permission,
        ActivityLogs,
        Document,
        Item,
        Documents,
        Sites,
        ContentTypes,
        SiteColumns,
        UserActivity,
        GroupActivity
    }
}

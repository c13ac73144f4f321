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
        GroupActivity,
        // Kinds a saved custom chart or its full grid reports on (the dashboard picks the grid by them).
        TenantSites, SiteClassicSites, SiteWeb, SiteCommunication, Resource, ListItem, Column, USER, RoleAssignment,
        // Any valid SharePoint object (the activity search spans every kind).
        SPValid = 1000
    }
}

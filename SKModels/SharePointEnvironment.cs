namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The kind of SharePoint a connection reaches: on premises (a server, 2016 or later: Server16)
    /// or online (SharePointOnline, Office365, SPO, Production: the tenant's production farm).
    /// </summary>
    public enum SharePointEnvironment
    {
        OnPremises,
        Server,
        Server16,
        SharePoint,
        SharePointOnline,
        Office365 = SharePointOnline,
        SPO = SharePointOnline,
        Production
    }
}

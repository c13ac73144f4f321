namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Kind of SharePoint a connection points at.
    /// SPO = ONLINE = Online = O365: SharePoint Online. Each connector piece tests "online" as SPO together
    /// with one of NoCoOnline, Azure or Dev, which stay distinct kinds of online connection.
    /// v15, v16 and Sharepoint2016 are on-premises versions.
    /// </summary>
    public enum SharePointVersion
    {
        SPO,
        ONLINE = SPO,
        SPOnline = SPO,
        Online = SPO,
        O365 = SPO,
        NoCoOnline,
        Azure,
        Dev,
        v15,
        v16,
        Sharepoint2016
    }
}

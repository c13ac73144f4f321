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
        // The scheduled run's name for SharePoint Online (Microsoft's cloud), whose site collections include OneDrive sites.
        MicrosoftAzure = SPO,
        NoCoOnline,
        Azure,
        Dev,
        v15,
        v16,
        Sharepoint2016,
        /// <summary>A team's site, reached through the team's Microsoft 365 sign-in.</summary>
        Teams,
        /// <summary>A farm read through its files rather than a live server: its web applications count as selectable nodes.</summary>
        ASPOSE,
        /// <summary>SharePoint 2007, which the CAML query builder and governance do not take as a connection.</summary>
        SP2007,
        LegacySP2007 = SP2007,
        Sharepoint2007 = SP2007,
        /// <summary>SharePoint 2010 (v14), whose pages sit under the unversioned _layouts path; SP2013 is v15.</summary>
        SP2010,
        SharePoint2010 = SP2010,
        /// <summary>SharePoint Server 2019 (the version a team site connection is given when built from a team).</summary>
        SP2019,
        SP2013 = v15,
        SP2016 = Sharepoint2016,
        // The import and export screens' other names.
        Microsoft365 = SPO,
        // SharePoint Server 2016 and later (the Slack wizard's site connection), as v16.
        Server16 = v16,
        // Governance's names: a Microsoft 365 account's entry and a SharePoint Online site; Unknown, a version not read.
        Office365 = SPO,
        SharepointOnline = SPO,
        Unknown = 1000
    }
}

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// The governance module a report belongs to.
    /// </summary>
    public enum ReportModule
    {
        SitePermissionReports,
        UserLinksReports,
        SiteItemReports,
        SharePointWOTeamsReports,
        ArchiveReports,
        SharePointFilesReports,
        ActivityLogs,
        PermissionsSummary,
        Activities,
        Sites,
        Lists,
        // The modules of the dashboard, the analytics screens and the custom (user-made) reports.
        Audit, Dashboard, Document, GovCustomRepo, List, ListAnalytics, PrgmReports, SPListAnalytics, Security, Sharing, Site,
        Support, Users, Wizard
    }
}

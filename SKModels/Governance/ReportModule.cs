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
        Lists
    }
}

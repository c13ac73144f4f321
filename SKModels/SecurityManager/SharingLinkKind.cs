namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>Who a sharing link lets in and what it lets them do.</summary>
    public enum SharingLinkKind
    {
        Uninitialized,
        Direct,
        OrganizationView,
        OrganizationEdit,
        AnonymousView,
        AnonymousEdit,
        Flexible
    }
}

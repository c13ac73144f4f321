namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Scope an audit event was recorded on.
    /// </summary>
    public enum AuditItemType
    {
        FileShared,
        List,
        Library,
        Web,
        Site,
        Folder
    }
}

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Broad group of a security audit action, shown in the security views.
    /// </summary>
    public enum SecurityAction
    {
        Write,
        DefinitionChanges,
        Security,
        Admin,
        View,
        Automated,
        Other,
        Reports
    }
}

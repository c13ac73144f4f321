namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A row of a security manager session report: one action taken on one resource.
    /// </summary>
    public class SMTransferredItem
    {
    }
}

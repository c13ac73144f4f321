namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// The report of one security manager session: the actions taken, shown when a toast's Open
    /// button is pressed.
    /// </summary>
    public class SecurityManagerSessionReport
    {
    }
}

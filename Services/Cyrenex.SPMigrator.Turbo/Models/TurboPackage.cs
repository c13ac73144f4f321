namespace Cyrenex.SPMigrator.Turbo.Models
{
    /// <summary>
    /// Per-tab state of the fast (Turbo) transfer, registered in each tab's lifetime scope so the
    /// services resolved there share it. It carries nothing until a tab starts a Turbo transfer.
    /// </summary>
    public class TurboPackage
    {
    }
}

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SetUpDefaultGroupsDialog
{
    /// <summary>
    /// Represent DefaultGroup on setup for site
    /// </summary>
    public enum DefaultGroup
    {
        /// <summary>
        /// Implicit values 0 to 2 follow declaration order; keep it when adding members.
        /// </summary>
        Visitors,
        Members,
        Owners
    }
}

using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Who can see draft items of a list (the list setting).
    /// </summary>
    public enum SKDraftVisibilityType
    {
        [Description("Any user who can read items")]
        Reader,
        [Description("Only users who can edit items")]
        Author,
        [Description("Only users who can approve items (and the author of the item)")]
        Approver
    }
}

/*
 * Declares two classes with no members, so only each class's type tells them apart.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    public class RefreshJobsMessage
    {
    }
    public class RefreshGovernanceJobsScreenMessage
    {
    }
}

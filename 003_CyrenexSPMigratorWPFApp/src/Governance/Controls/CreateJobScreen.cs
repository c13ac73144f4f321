/*
 * Job creation steps numbered from 1, Connection before CreateJob; zero matches no member.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public enum CreateJobScreen
    {
        Connection = 1,
        CreateJob = 2
    }
}

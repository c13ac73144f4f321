using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Prepares the services before a workflow copy.</summary>
    public static class WorkflowHelper
    {
        /// <summary>
        /// Called before a workflow copy to swap in the entry point's SharePoint content factory.
        /// In this build the workflow migrator (SKWorkFlowMigrator) takes its site readers from
        /// IMigrationBaseFactory and there is no other entry-point factory to swap, so it completes at once.
        /// </summary>
        public static Task OverrideEntryPointSPContentFactory()
        {
            return Task.CompletedTask;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a workflow copy, what would happen to each selected workflow; nothing is written.</summary>
    public class SKWorkflowPreMigrator : SKMigratorBase, ISKWorkflowPreMigrator
    {
        public SKWorkflowPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a workflow: failed when the source no longer holds it, or when the list it runs on
        /// has no list of that title in the destination; a warning when the destination already has it
        /// (skipped or updated by the copy); ready otherwise.
        /// </summary>
        public Task StartWorkflowsPreCheck(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl)
        {
            var config = OMigrationConfigPackage;
            var srcWeb = SharePointServer.At(sourceSiteUrl).GetWeb(sourceSiteUrl);
            var destWeb = SharePointServer.At(destinationSiteUrl).GetWeb(destinationSiteUrl);
            foreach (var workflow in workflows ?? new List<SKWorkFlow>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                var row = MigrationHelper.CreateItemDetails(workflow.Name, "Workflow", SharePointSiteObject.WorkFlow, config, sourceSiteUrl, destinationSiteUrl);
                try
                {
                    var source = SKWorkflowCopy.FindWorkflow(srcWeb, workflow);
                    if (source == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"Workflow '{workflow.Name}' does not exist in the source site.");
                    else
                    {
                        var destList = source.IsReusable ? null : SKWorkflowCopy.MatchingList(srcWeb, destWeb, source.AssociatedListId);
                        if (!source.IsReusable && destList == null)
                            MigrationHelper.ItemErrorStatusInitializer(row, $"The list '{SKWorkflowCopy.ListTitle(srcWeb, source.AssociatedListId)}' the workflow runs on does not exist in the destination site.");
                        else if (SKWorkflowCopy.FindInDestination(destWeb, source.Name, destList?.Id ?? Guid.Empty) != null)
                            MigrationHelper.ItemWarningInitializer(row, $"'{source.Name}' already exists in the destination site.");
                        else
                            MigrationHelper.ItemSuccessInitializer(row);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    config.Logger?.LogException(ex, $"PreMigration: While checking '{workflow.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }
    }
}

/*
 * Verifies a finished workflow copy by reading both sites and sending one report row for each
 * selected workflow. Both webs are opened once, before the loop, and reused for every workflow.
 * Each lookup goes through SKWorkflowCopy, so the check finds a workflow and its list the way that
 * class does. Rows are sent in input order through NotifyItemTransferred, and a row is still sent
 * when its check throws, unless cancellation stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>Checks, after a workflow copy, that each selected workflow stands in the destination as in the source.</summary>
    public class SKWorkflowPostMigrator : SKMigratorBase, ISKWorkflowPostMigrator
    {
        public SKWorkflowPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a workflow: successful when the destination has it on the list of the same title
        /// (or on the web, for a reusable one) with the source's platform; failed when it is missing or
        /// its platform differs.
        /// </summary>
        public Task StartWorkflowsPostCheck(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl)
        {
            var config = OMigrationConfigPackage;
            // Both webs are resolved outside the try, so a failure here leaves the method with the
            // exception and sends no rows.
            var srcWeb = SharePointServer.At(sourceSiteUrl).GetWeb(sourceSiteUrl);
            var destWeb = SharePointServer.At(destinationSiteUrl).GetWeb(destinationSiteUrl);
            // A null list is treated as empty, so no rows are sent and the method still completes.
            foreach (var workflow in workflows ?? new List<SKWorkFlow>())
            {
                // This runs before the row is created, so a cancellation sends no row for the
                // current workflow; the catch filter below lets the exception through.
                config.CancellationToken.ThrowIfCancellationRequested();
                var row = MigrationHelper.CreateItemDetails(workflow.Name, "Workflow", SharePointSiteObject.WorkFlow, config, sourceSiteUrl, destinationSiteUrl);
                try
                {
                    // A workflow missing from the source goes through the catch, so it is logged
                    // and reported as a failed row.
                    var source = SKWorkflowCopy.FindWorkflow(srcWeb, workflow)
                                 ?? throw new InvalidOperationException($"Workflow '{workflow.Name}' does not exist in the source site.");
                    // A list workflow needs the destination list that MatchingList finds from the
                    // source list id; a reusable workflow has no list and is looked up on the web
                    // with Guid.Empty.
                    var destList = source.IsReusable ? null : SKWorkflowCopy.MatchingList(srcWeb, destWeb, source.AssociatedListId);
                    // When a list workflow's list has no match, copy stays null and the row fails
                    // as not found, without a search on the web.
                    var copy = source.IsReusable || destList != null ? SKWorkflowCopy.FindInDestination(destWeb, source.Name, destList?.Id ?? Guid.Empty) : null;
                    if (copy == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"'{source.Name}' was not found in the destination site.");
                    else if (!string.Equals(copy.PlatformType, source.PlatformType, StringComparison.OrdinalIgnoreCase))
                        MigrationHelper.ItemErrorStatusInitializer(row, $"'{source.Name}' is a {copy.PlatformType} workflow in the destination; the source's is {source.PlatformType}.");
                    else
                        MigrationHelper.ItemSuccessInitializer(row);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    config.Logger?.LogException(ex, $"PostMigration: While checking '{workflow.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                // This is sent after the try/catch, so each workflow that is not cancelled yields
                // exactly one row.
                config.NotifyItemTransferred(row);
            }
            // All the work runs on the caller's thread, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}

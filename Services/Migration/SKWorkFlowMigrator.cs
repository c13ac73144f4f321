/*
 * Copies workflow associations from one web to another, one explorer row at a time. Each row is
 * reported, its source workflow is found, a non-reusable workflow's list is matched in the
 * destination, and the Skip rule is checked against an existing association. Then the task and
 * history lists are ensured, and the association is added or updated under the destination
 * server's lock. A failure on one row is logged on that row and the loop goes on; anything that
 * escapes the loop, cancellation included, is reported as a run failure and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Copies workflow associations from a source site to a destination site.</summary>
    public class SKWorkFlowMigrator : SKMigratorBase, ISKWorkFlowMigrator
    {
        public SKWorkFlowMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// A list workflow is associated with the destination's list of the same title (failing when
        /// that list is missing), with task and history lists of the source's titles, made in the
        /// destination when it lacks them; a reusable workflow goes to the destination web. A workflow
        /// the destination already has (same name on the same list) is skipped under the Skip rule, or
        /// else takes the source's description, platform and restriction.
        /// </summary>
        public Task StartWorkflowMigration(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var srcWeb = SharePointServer.At(sourceSiteUrl).GetWeb(sourceSiteUrl);
                var destWeb = SharePointServer.At(destinationSiteUrl).GetWeb(destinationSiteUrl);
                foreach (var workflow in workflows ?? new List<SKWorkFlow>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    // The row's destination path is the workflow's name, since an association has
                    // no URL of its own.
                    var row = MigrationHelper.CreateItemDetails(workflow.Name, "Workflow", SharePointSiteObject.WorkFlow, config, sourceSiteUrl, destinationSiteUrl,
                        sourceObjectId: workflow.ID, sourceObjectPath: workflow.Url, destinationObjectPath: workflow.Name);
                    // The row is reported before any work. The finally below reports it again with
                    // SaveMode.Append once its status is set, including after a skip, because
                    // continue still runs the finally.
                    config.NotifyItemTransferred(row);
                    try
                    {
                        var source = SKWorkflowCopy.FindWorkflow(srcWeb, workflow)
                                     ?? throw new InvalidOperationException($"Workflow '{workflow.Name}' does not exist in the source site.");
                        // A reusable workflow keeps Guid.Empty. That value is both the list id
                        // used for the existence lookup and the one stored on a new association.
                        Guid destListId = Guid.Empty;
                        if (!source.IsReusable)
                        {
                            // A list workflow whose list is missing in the destination throws
                            // here. The catch below marks that row as an error and moves on to the
                            // next workflow.
                            destListId = (SKWorkflowCopy.MatchingList(srcWeb, destWeb, source.AssociatedListId)
                                          ?? throw new InvalidOperationException($"The list '{SKWorkflowCopy.ListTitle(srcWeb, source.AssociatedListId)}' the workflow runs on does not exist in the destination site.")).Id;
                        }
                        var existing = SKWorkflowCopy.FindInDestination(destWeb, source.Name, destListId);
                        if (existing != null && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip)
                        {
                            MigrationHelper.ItemSkipInitializer(source.Name, SharePointSiteObject.WorkFlow, config.CurrentDestinationWeb?.SiteName, row);
                            continue;
                        }
                        // Both lists are ensured even when an existing association is only being
                        // updated. EnsureList takes the destination lock itself, so it runs before
                        // the block below.
                        var taskListId = EnsureList(srcWeb, destWeb, source.TaskListId, "Workflow Tasks");
                        var historyListId = EnsureList(srcWeb, destWeb, source.HistoryListId, "Workflow History");
                        lock (destWeb.Server.SyncRoot)
                        {
                            if (existing == null)
                            {
                                existing = new SPWorkflow { Name = source.Name, AssociatedListId = destListId };
                                destWeb.Workflows.Add(existing);
                                row.Action = MigrateAction.ADD;
                            }
                            else
                                row.Action = MigrateAction.UPDATE;
                            // These settings are written for both new and existing associations,
                            // so an update overwrites the destination's values with the source's.
                            existing.Description = source.Description;
                            existing.PlatformType = source.PlatformType;
                            existing.RestrictToType = source.RestrictToType;
                            existing.TaskListId = taskListId;
                            existing.HistoryListId = historyListId;
                        }
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrowing ends the whole loop. The outer catch then also reports the
                        // cancellation as a run failure.
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartWorkflowMigration: While copying the workflow '{workflow.Name}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                // All work is synchronous, so errors are thrown to the caller directly rather than
                // through a faulted task.
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying workflows", ex);
                throw;
            }
        }

        /// <summary>
        /// The destination list of the source list's title (the default title when the source names
        /// none), made as a plain list when the destination lacks it.
        /// </summary>
        private static Guid EnsureList(SPWeb srcWeb, SPWeb destWeb, Guid sourceListId, string defaultTitle)
        {
            // The title can be empty when the source's list id names no list. For example, a
            // missing history list falls back to "Workflow History".
            var title = SKWorkflowCopy.ListTitle(srcWeb, sourceListId);
            if (string.IsNullOrEmpty(title))
                title = defaultTitle;
            lock (destWeb.Server.SyncRoot)
            {
                // Lists are matched by title without case. A new list gets a URL built from the
                // title with its spaces removed, for example "Workflow Tasks" becomes
                // "Lists/WorkflowTasks".
                var list = destWeb.Lists.Find(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase))
                           ?? destWeb.AddList(title, "Lists/" + title.Replace(" ", string.Empty), false);
                return list.Id;
            }
        }
    }
}

/*
 * Copies site users into the run's current destination web and reports one row per user. Each
 * user's destination login comes from the run's people-or-group mappings. The source user is
 * looked up on the source server and the destination principal is resolved on the destination
 * server, and the destination's users are changed only under that server's lock. A failure marks
 * only that user's row, while cancellation marks the row aborted and ends the run.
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
    /// <summary>Copies site users from the run's source site to its destination site.</summary>
    public class SKUserMigrator : SKMigratorBase, ISKUserMigrator
    {
        public SKUserMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Each user still in the source is added to the destination under its mapped account;
        /// a user the destination already holds is skipped (the site-object exists rule) or
        /// updated with the source's name and email.
        /// </summary>
        public Task StartMigrateUsers(List<SKPeopleOrGroupInfo> users)
        {
            try
            {
                var config = OMigrationConfigPackage;
                // Both current webs must be set; a null one throws here, before any row is
                // created, and the exception reaches the outer catch.
                string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
                var srcServer = SharePointServer.At(srcUrl);
                var destServer = SharePointServer.At(destUrl);
                foreach (var user in users ?? new List<SKPeopleOrGroupInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    string destLogin = SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, user.LoginName, user.Name);
                    // The row records the source login and the mapped login as its two object
                    // paths.
                    var row = MigrationHelper.CreateItemDetails(user.Name, "User", SharePointSiteObject.SPUsers, config, srcUrl, destUrl,
                        sourceObjectPath: user.LoginName, destinationObjectPath: destLogin);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        var source = SKSiteObjectMappings.FindSource(srcServer, user, false)
                                     ?? throw new InvalidOperationException($"User '{user.LoginName ?? user.Name}' does not exist in the source site.");
                        // The existing principal is resolved before the lock is taken, and that
                        // single result decides both the skip and the choice between adding and
                        // updating.
                        var existing = destServer.ResolvePrincipal(destLogin, false);
                        if (existing != null && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip)
                        {
                            MigrationHelper.ItemSkipInitializer(destLogin, SharePointSiteObject.SPUsers, config.CurrentDestinationWeb.SiteName, row);
                            // continue still runs the finally block, so a skipped user's row is
                            // appended like any other.
                            continue;
                        }
                        lock (destServer.SyncRoot)
                        {
                            if (existing == null)
                            {
                                // A mapped account keeps the mapped login; its name and email come from the source.
                                destServer.AddUser(destLogin, source.Title, source.Email);
                                row.Action = MigrateAction.ADD;
                            }
                            else
                            {
                                existing.Title = source.Title;
                                // The title is always overwritten, but when the source has no
                                // email the destination keeps its current one.
                                existing.Email = source.Email ?? existing.Email;
                                row.Action = MigrateAction.UPDATE;
                            }
                        }
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        // The row is marked aborted and then sent by the finally block before the
                        // exception ends the loop and reaches the outer catch.
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartMigrateUsers: While copying the user '{user.LoginName}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // The run failure is reported and the exception is rethrown, so the caller still
                // sees the failure.
                NotifyRunFailed(OMigrationConfigPackage, "Copying users", ex);
                throw;
            }
        }
    }
}

/*
 * Copies SharePoint groups, and users into a destination group, from the run's source site to its
 * destination site, reaching both through SharePointServer.At with the current web URLs. Every
 * user and group name passes through SKSiteObjectMappings.MapPrincipal, and Ensure resolves or
 * creates the destination account for owners and members. Both copy methods write one report row
 * per entry, announced before the work and appended with its final state after. Per-entry errors
 * are logged on their row, while a cancellation marks the row aborted and ends the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Copies SharePoint groups, or users into a group, from the run's source site to its destination site.</summary>
    public class SKSharePointGroupMigrator : SKMigratorBase, ISKSharePointGroupMigrator
    {
        public SKSharePointGroupMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Each group still in the source is created in the destination under its mapped name with
        /// the source's description and membership settings; its owner and members are added under
        /// their mapped accounts. A group the destination already holds is skipped (the site-object
        /// exists rule) or gets the members it lacks.
        /// </summary>
        public Task StartMigrateGroups(List<SKPeopleOrGroupInfo> groups)
        {
            // Failures while resolving the servers, and cancellations rethrown from a row, reach
            // the outer catch. It raises the failure notice, which is skipped for a cancellation,
            // and then rethrows.
            try
            {
                var config = OMigrationConfigPackage;
                string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
                var srcServer = SharePointServer.At(srcUrl);
                var destServer = SharePointServer.At(destUrl);
                foreach (var group in groups ?? new List<SKPeopleOrGroupInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    // The destination name comes from the run's mappings. Without a mapping it is
                    // the group's own login name, or its name when the login name is empty.
                    string destName = SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, group.LoginName, group.Name);
                    var row = MigrationHelper.CreateItemDetails(group.Name, "Group", SharePointSiteObject.SPGroups, config, srcUrl, destUrl,
                        sourceObjectPath: group.LoginName, destinationObjectPath: destName);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        // The source group is found by login name, then id, then name. A group
                        // that is gone fails only its own row.
                        var source = SKSiteObjectMappings.FindSource(srcServer, group, true)
                                     ?? throw new InvalidOperationException($"Group '{group.Name}' does not exist in the source site.");
                        var dest = destServer.ResolvePrincipal(destName, true);
                        // Without a template, or under any rule other than Skip, an existing
                        // destination group is updated. Its settings are overwritten and missing
                        // members are added, but members it has beyond the source's are kept.
                        if (dest != null && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip)
                        {
                            MigrationHelper.ItemSkipInitializer(destName, SharePointSiteObject.SPGroups, config.CurrentDestinationWeb.SiteName, row);
                            continue;
                        }
                        List<SPPrincipal> members;
                        SPPrincipal owner;
                        // Members and owner are copied out while holding the source server's lock,
                        // and that lock is released before the destination server's lock is taken.
                        lock (srcServer.SyncRoot)
                        {
                            members = source.Members.ToList();
                            owner = source.Owner;
                        }
                        lock (destServer.SyncRoot)
                        {
                            // The action is decided before AddGroup runs, so a group created here
                            // is reported as ADD and one found by name as UPDATE.
                            row.Action = dest == null ? MigrateAction.ADD : MigrateAction.UPDATE;
                            dest = dest ?? destServer.AddGroup(destName);
                            dest.Description = source.Description;
                            dest.OnlyAllowMembersViewMembership = source.OnlyAllowMembersViewMembership;
                            dest.AllowMembersEditMembership = source.AllowMembersEditMembership;
                            dest.AllowRequestToJoinLeave = source.AllowRequestToJoinLeave;
                            dest.AutoAcceptRequestToJoinLeave = source.AutoAcceptRequestToJoinLeave;
                            dest.RequestToJoinLeaveEmailSetting = source.RequestToJoinLeaveEmailSetting;
                            if (owner != null)
                                dest.Owner = ReferenceEquals(owner, source) ? dest : Ensure(destServer, owner);
                            foreach (var member in members)
                            {
                                var destMember = Ensure(destServer, member);
                                // Membership is checked first, so copying the same group again
                                // adds no member twice.
                                if (!dest.Members.Contains(destMember))
                                    dest.Members.Add(destMember);
                            }
                        }
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartMigrateGroups: While copying the group '{group.Name}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        // This also runs when a skip leaves the try with continue, so skipped rows
                        // are appended too.
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying groups", ex);
                throw;
            }
        }

        /// <summary>
        /// Each user still in the source is added, under its mapped account, to the destination
        /// group; a user already in the group is skipped. A destination group that is gone fails
        /// every row.
        /// </summary>
        public Task MigrateGroupUsers(List<SKPeopleOrGroupInfo> users, SKPeopleOrGroupInfo destinationGroup)
        {
            // Unlike StartMigrateGroups, there is no outer catch here, so a failure before the
            // loop reaches the caller without the failure notice.
            var config = OMigrationConfigPackage;
            string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
            var srcServer = SharePointServer.At(srcUrl);
            var destServer = SharePointServer.At(destUrl);
            // The target group is resolved once on the destination server, by login name, id or
            // name. When it is missing, or destinationGroup is null, each user's row fails with
            // the same error and the loop goes on.
            var group = destinationGroup == null ? null : SKSiteObjectMappings.FindSource(destServer, destinationGroup, true);
            foreach (var user in users ?? new List<SKPeopleOrGroupInfo>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                string destLogin = SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, user.LoginName, user.Name);
                var row = MigrationHelper.CreateItemDetails(user.Name, "User", SharePointSiteObject.SPUsers, config, srcUrl, destUrl,
                    sourceObjectPath: user.LoginName, destinationObjectPath: destinationGroup?.Name);
                config.NotifyItemTransferred(row);
                try
                {
                    if (group == null)
                        throw new InvalidOperationException($"Group '{destinationGroup?.Name}' does not exist in the destination site.");
                    var source = SKSiteObjectMappings.FindSource(srcServer, user, false)
                                 ?? throw new InvalidOperationException($"User '{user.LoginName ?? user.Name}' does not exist in the source site.");
                    lock (destServer.SyncRoot)
                    {
                        // The mapped account is looked up as a user, and created from the source
                        // user's title and email when absent. This happens under the same
                        // destination lock as the membership check.
                        var destUser = destServer.ResolvePrincipal(destLogin, false) ?? destServer.AddUser(destLogin, source.Title, source.Email);
                        // A user already in the group is skipped. The continue leaves both the
                        // lock and the try, and the finally still appends the row.
                        if (group.Members.Contains(destUser))
                        {
                            MigrationHelper.ItemSkipInitializer(destLogin, SharePointSiteObject.SPUsers, group.Title, row);
                            continue;
                        }
                        group.Members.Add(destUser);
                        row.Action = MigrateAction.ADD;
                    }
                    MigrationHelper.ItemSuccessInitializer(row);
                }
                catch (OperationCanceledException)
                {
                    MigrationHelper.ItemAbortStatusInitializer(row);
                    throw;
                }
                catch (Exception ex)
                {
                    config.Logger?.LogException(ex, $"MigrateGroupUsers: While adding the user '{user.LoginName}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                finally
                {
                    config.NotifyItemTransferred(row, SaveMode.Append);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>The destination's account for a source user or group (mapped), added when the destination lacks it.</summary>
        private SPPrincipal Ensure(SharePointServer destServer, SPPrincipal source)
        {
            // The lookup is by login name and title, so a mapped principal gets its mapped account
            // and an unmapped one keeps its own login name. The account is resolved or created as
            // the same kind, group or user, as the source.
            string name = SKSiteObjectMappings.MapPrincipal(OMigrationConfigPackage.PeopleOrGroupMappings, source.LoginName, source.Title);
            return destServer.ResolvePrincipal(name, source.IsGroup)
                   ?? (source.IsGroup ? destServer.AddGroup(name) : destServer.AddUser(name, source.Title, source.Email));
        }
    }
}

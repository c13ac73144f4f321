/*
 * Breaks and restores permission inheritance for a web, or for one of its lists when a list id is
 * given, and reads the assignments the parent hands down. Each method resolves the web from the
 * connection and URL first. ListOf then turns the optional id into a list, throwing for an id the
 * web does not hold. When a list is found, the list case is handled and the web is left alone.
 * Results are returned as already completed tasks, since the work itself runs synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>
    /// A web's or a list's permission inheritance: break it, restore it, and what the parent gives
    /// (the inheritance check). A list's parent is its web.
    /// </summary>
    public partial class SKSecurityManager
    {
        /// <summary>
        /// Answers HasUniqueRoleAssignments as read after the break, so true means the object now
        /// keeps its own permissions. copyRoleAssignments decides whether the inherited assignments
        /// are copied into them.
        /// </summary>
        public Task<bool> BreakRoleInheritance(Connection connection, string siteUrl, bool copyRoleAssignments, Guid? listId = null)
        {
            var web = Web(connection, siteUrl);
            var list = ListOf(web, listId);
            if (list != null)
            {
                list.BreakRoleInheritance(copyRoleAssignments);
                Logger?.LogInfoMessage($"BreakRoleInheritance: the list '{list.Title}' of {web.Url} has its own permissions (copied: {copyRoleAssignments}).");
                return Task.FromResult(list.HasUniqueRoleAssignments);
            }
            web.BreakRoleInheritance(copyRoleAssignments);
            Logger?.LogInfoMessage($"BreakRoleInheritance: {web.Url} has its own permissions (copied: {copyRoleAssignments}).");
            return Task.FromResult(web.HasUniqueRoleAssignments);
        }

        public Task<bool> ResetRoleInheritance(Connection connection, string siteUrl, Guid? listId = null)
        {
            var web = Web(connection, siteUrl);
            var list = ListOf(web, listId);
            if (list != null)
            {
                list.ResetRoleInheritance();
                // True when, after the reset, the list no longer has unique assignments. Lists
                // skip the parent check below because a list's parent is its web.
                return Task.FromResult(!list.HasUniqueRoleAssignments);
            }
            // A web with no ParentWeb has nothing to inherit from, so it answers false without
            // touching its permissions.
            if (web.ParentWeb == null)
            {
                Logger?.LogInfoMessage($"ResetRoleInheritance: {web.Url} is a site collection's root; it has no parent to inherit from.");
                return Task.FromResult(false);
            }
            web.ResetRoleInheritance();
            return Task.FromResult(!web.HasUniqueRoleAssignments);
        }

        public Task<List<SKMRoleAssignment>> GetParentRoleAssignments(Connection connection, string siteUrl, Guid? listId = null)
        {
            var web = Web(connection, siteUrl);
            // For a list, the parent is the web itself, so the web's effective assignments are
            // returned, with no list attached to the models.
            if (ListOf(web, listId) != null)
                return Task.FromResult(web.EffectiveRoleAssignments.Select(a => ToModel(web, a, null)).ToList());
            var parent = web.ParentWeb;
            // A web without a parent gives an empty list rather than null.
            var result = parent == null ? new List<SKMRoleAssignment>()
                : parent.EffectiveRoleAssignments.Select(a => ToModel(parent, a, null)).ToList();
            return Task.FromResult(result);
        }
    }
}

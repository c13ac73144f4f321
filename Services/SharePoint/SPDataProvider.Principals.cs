/*
 * Reads the principals of the provider's web server for the users and groups mapping step: a text
 * search over users and groups, a check that a group id exists, and the disabled user accounts.
 * Each method holds the server's SyncRoot lock for its whole read. Results are mapped through
 * ToModel, then given their type labels here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>What the users and groups mapping step reads of a site's principals.</summary>
    public partial class SPDataProvider
    {
        public List<SKPeopleOrGroupInfo> GetUserOrGroups(string searchText)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
            {
                // With a blank search every principal passes; otherwise a principal passes when
                // its title, login name or e-mail contains the text anywhere, ignoring case, so
                // "own" matches "Site Owners". Null fields are skipped.
                return server.Principals
                    .Where(p => string.IsNullOrWhiteSpace(searchText) || new[] { p.Title, p.LoginName, p.Email }
                        .Any(v => v != null && v.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))
                    .OrderBy(p => p.Title)
                    .Select(p =>
                    {
                        var model = ToModel(p);
                        // Groups get SKConstant.SharePointGroup as type and the group site-object
                        // kind; a user's SPSiteObject is left as the model came.
                        model.Type = p.IsGroup ? SKConstant.SharePointGroup : "User";
                        if (p.IsGroup)
                            model.SPSiteObject = SharePointSiteObject.SharePointGroup;
                        return model;
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// True only when a principal that is a group carries that id; a user with the same id does
        /// not count.
        /// </summary>
        public bool IsGroupAvailable(int groupId)
        {
            var server = Web.Server;
            lock (server.SyncRoot)
                return server.Principals.Any(p => p.IsGroup && p.Id == groupId);
        }

        /// <summary>
        /// Returns the disabled user accounts by title, each marked unresolved; groups are left
        /// out.
        /// </summary>
        public List<SKPeopleOrGroupInfo> UnReslovedUsersInfo(CancellationToken token)
        {
            var server = Web.Server;
            var users = new List<SKPeopleOrGroupInfo>();
            lock (server.SyncRoot)
            {
                foreach (var principal in server.Principals.Where(p => !p.IsGroup && p.IsAccountDisabled).OrderBy(p => p.Title))
                {
                    // Checked before each principal is mapped, so a cancelled token throws
                    // OperationCanceledException out of the lock and the partial list is dropped.
                    token.ThrowIfCancellationRequested();
                    var model = ToModel(principal);
                    model.IsResolved = false;
                    model.Type = "User";
                    users.Add(model);
                }
            }
            return users;
        }
    }
}

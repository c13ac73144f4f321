/*
 * Searches the principals held by each requested site's server for the typed text and turns the
 * matches into people-picker entries. Each distinct site URL, or the connection's own site when
 * none are given, is scanned under its server's SyncRoot. Matches are then filtered by kind,
 * de-duplicated and flagged as guests. When allowed, a well-formed email address that no found
 * user carries is offered as an external person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>The people pickers' search: the principals of the sites' servers that match the typed text.</summary>
    public class PrincipalHelper : SharePointServiceBase, IPrincipalHelper
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public PrincipalHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<List<SMPrincipal>> SearchUserOrGroups(string searchText, Connection connection, List<string> siteUrls, PrincipalType principalType,
            bool allowExternalEmails, bool includeSiteUsers)
        {
            var result = new List<SMPrincipal>();
            var text = searchText?.Trim();
            // Blank or whitespace-only text returns an empty list without touching any server.
            if (string.IsNullOrEmpty(text))
                return Task.FromResult(result);
            // The kinds combine: User asks for users (as includeSiteUsers does); any other kind for groups.
            bool groups = (principalType & ~PrincipalType.User) != PrincipalType.None;
            bool users = principalType.HasFlag(PrincipalType.User) || includeSiteUsers;
            // Without site URLs the connection's site is used. A null connection leaves a null
            // URL, which the filter below skips, so the result is empty.
            var urls = siteUrls != null && siteUrls.Count > 0 ? siteUrls : new List<string> { connection?.SiteUrl };
            // URLs are compared case-insensitively, so the same site typed in two casings is
            // scanned once.
            foreach (var url in urls.Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var web = Web(connection, url);
                List<SPPrincipal> principals;
                lock (web.Server.SyncRoot)
                    principals = web.Server.Principals.Where(p => Matches(p, text)).OrderBy(p => p.Title).ToList();
                foreach (var p in principals)
                {
                    if (p.IsGroup ? !groups : !users)
                        continue;
                    // Groups are de-duplicated by login across all sites, users only within the
                    // same site. A user found on two sites therefore appears twice, with different
                    // SiteCollectionUrl values.
                    if (result.Any(r => string.Equals(r.LoginName, p.LoginName, StringComparison.OrdinalIgnoreCase)
                                        && (p.IsGroup || string.Equals(r.SiteCollectionUrl, web.Url, StringComparison.OrdinalIgnoreCase))))
                        continue;
                    // A guest (an outsider invited to the tenant) has #ext# in the login: an External person, whom Grant invites.
                    bool guest = p.LoginName != null && p.LoginName.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0;
                    result.Add(p.IsGroup
                        ? new SMGroup { Id = p.Id, Name = p.Title, Title = p.Title, LoginName = p.LoginName, PrincipalType = PrincipalType.Group, SiteCollectionUrl = web.Url, Description = p.Description }
                        : (SMPrincipal)new SMUser { Id = p.Id, Name = p.Title, Title = p.Title, LoginName = p.LoginName, Email = p.Email, PrincipalType = guest ? PrincipalType.External : PrincipalType.User,
                                                    SiteCollectionUrl = web.Url, IsExternal = guest });
                }
            }
            // The typed address is added only when no listed user already has that email, compared
            // case-insensitively.
            if (allowExternalEmails && EmailPattern.IsMatch(text) && !result.Any(r => string.Equals(r.Email, text, StringComparison.OrdinalIgnoreCase)))
                result.Add(new SMUser { Name = text, Title = text, LoginName = text, Email = text, PrincipalType = PrincipalType.External, IsExternal = true });
            return Task.FromResult(result);
        }

        /// <summary>
        /// Case-insensitive substring test on title, login or email; a null field never matches.
        /// </summary>
        private static bool Matches(SPPrincipal principal, string text)
        {
            return new[] { principal.Title, principal.LoginName, principal.Email }
                .Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>The managed keywords of the site's term store, for the keyword picker.</summary>
    public partial class SPDataProvider
    {
        /// <summary>The term set SharePoint keeps enterprise keywords in.</summary>
        public const string KeywordsTermSetName = "Keywords";

        /// <summary>
        /// The terms of the term store (the site's; none when termStore names another) that may be used for tagging and whose label starts with the
        /// text (ignoring case), keywords first; a term of the keyword set is marked as a keyword.
        /// </summary>
        public Task<List<SKTaxKeyword>> GetEnterPriseKeywords(string searchText, SKTermStore termStore, string siteUrl)
        {
            var server = SharePointRequest.Web(Connection, string.IsNullOrEmpty(siteUrl) ? SiteUrl : siteUrl).Server;
            var result = new List<SKTaxKeyword>();
            if (string.IsNullOrWhiteSpace(searchText))
                return Task.FromResult(result);
            lock (server.SyncRoot)
            {
                var store = server.TermStore;
                if (termStore != null && termStore.Id != store.Id)
                    return Task.FromResult(result);
                foreach (var set in store.Groups.SelectMany(g => g.TermSets).Where(s => s.IsAvailableForTagging))
                {
                    var isKeywordSet = string.Equals(set.Name, KeywordsTermSetName, StringComparison.OrdinalIgnoreCase);
                    result.AddRange(AllTerms(set.Terms)
                        .Where(t => t.IsAvailableForTagging && t.Name != null && t.Name.StartsWith(searchText.Trim(), StringComparison.OrdinalIgnoreCase))
                        .Select(t => new SKTaxKeyword { Id = t.Id.ToString("d"), Value = t.Name, IsKeyword = isKeywordSet }));
                }
            }
            return Task.FromResult(result.OrderByDescending(k => k.IsKeyword).ThenBy(k => k.Value, StringComparer.OrdinalIgnoreCase).ToList());
        }

        private static IEnumerable<SPTerm> AllTerms(IEnumerable<SPTerm> terms)
        {
            foreach (var term in terms)
            {
                yield return term;
                foreach (var child in AllTerms(term.Terms))
                    yield return child;
            }
        }
    }
}

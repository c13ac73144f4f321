using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// What a scheduled Teams to Teams content job keeps beside its migration config (as JSON in the
    /// scheduled item): the source and destination teams, sites and lists, and for an items
    /// migration the folders, the source view, the CAML query context and the review lines.
    /// </summary>
    public class TeamsToTeamsAdditionalInfo
    {
        public string SourceTeamId { get; set; }
        public string DestTeamId { get; set; }
        public string SourceTeamName { get; set; }
        public string DestTeamName { get; set; }
        public string SourceSiteUrl { get; set; }
        public string DestSiteUrl { get; set; }
        public ListAdditionalInfo SourceList { get; set; }
        public ListAdditionalInfo DestList { get; set; }
        /// <summary>Files and folders are migrated (rather than whole channels).</summary>
        public bool IsItemsMigration { get; set; }
        public string SourceRelativeUrl { get; set; }
        public string DestRelativeUrl { get; set; }
        public string SrourceViewId { get; set; }
        /// <summary>The serialized CAML query context chosen in the query builder.</summary>
        public string CamlQueryContext { get; set; }
        public List<string> ItemsInfo { get; set; }
    }
}

using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.ViewModel
{
    /// <summary>
    /// What a content screen or dialog works on: the source and target connections and the
    /// source and target lists picked in the explorers.
    /// </summary>
    public class ContentMigrationInputPackage
    {
        public Connection SourceConnetion { get; set; }
        public Connection TargetConnection { get; set; }
        public Resource SourceList { get; set; }
        public Resource TargetList { get; set; }

        /// <summary>The site (web) of the source list.</summary>
        public string SourceSiteUrl => SourceList?.SiteUrl;

        /// <summary>The site (web) of the target list.</summary>
        public string TargetSiteUrl => TargetList?.SiteUrl;
    }
}

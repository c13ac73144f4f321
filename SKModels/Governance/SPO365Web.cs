using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A web of a site collection as a data-collection job read it, with its list totals.</summary>
    public class SPO365Web : SPWebProperties
    {
        public Guid Id { get; set; }
        public SecurityManager.SMUser Author { get; set; }
        /// <summary>The web template, e.g. "STS#3".</summary>
        public string WebTemplate { get; set; }
        /// <summary>The web's language (LCID, e.g. 1033).</summary>
        public int Language { get; set; }
    }
}

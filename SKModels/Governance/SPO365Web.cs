using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A web of a site collection as a data-collection job read it, with its list totals.</summary>
    public class SPO365Web
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public int ListsCount { get; set; }
        public int LibraryCount { get; set; }
        public int ItemsCount { get; set; }
    }
}

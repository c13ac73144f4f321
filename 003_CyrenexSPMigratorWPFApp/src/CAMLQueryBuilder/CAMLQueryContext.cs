using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// What a CAML query was built against, kept (as JSON) with a scheduled job so its settings
    /// screen reopens the query builder on the same list view.
    /// </summary>
    public class CAMLQueryContext
    {
        /// <summary>The list view whose fields the query was built from.</summary>
        public SKListViewDetail ViewDetails { get; set; }
    }
}

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A paged grid's request and answer: the caller sets PageIndex (1-based) and ItemsPerPage,
    /// the query fills TotalRecords and TotalPages.
    /// </summary>
    public class GridSettings
    {
        public int PageIndex { get; set; } = 1;

        public int ItemsPerPage { get; set; }

        public int TotalRecords { get; set; }

        public int TotalPages { get; set; }
    }
}

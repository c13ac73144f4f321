namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site or list column as the column report lists it: where it is defined and its settings.</summary>
    public class SPColumn
    {
        public string Id { get; set; }
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        /// <summary>The column's source (the list or site it comes from).</summary>
        public string SourceID { get; set; }
        /// <summary>Where it is defined: the site's or list's server-relative address.</summary>
        public string Scope { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        public string ListTitle { get; set; }
        public bool Hidden { get; set; }
        public bool Indexed { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsUnknownType { get; set; }
        public bool ReadOnlyField { get; set; }
        public bool Sealed { get; set; }
        public bool? Sortable { get; set; }
    }
}

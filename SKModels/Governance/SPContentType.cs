namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A content type of a web or a list, as the content type report lists it.</summary>
    public class SPContentType
    {
        /// <summary>The hexadecimal id; a child's id starts with its parent's.</summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string ParentContentTypeId { get; set; }
        public bool Hidden { get; set; }
        /// <summary>The columns it carries (its field links).</summary>
        public int FieldsCount { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        /// <summary>Empty for a web's (site) content type.</summary>
        public string ListTitle { get; set; }
        /// <summary>Where it is defined: the URL of its web, or of its list's root folder.</summary>
        public string Scope { get; set; }
        public string DocumentTemplate { get; set; }
        public string SchemaXml { get; set; }
        /// <summary>The name of the content type it inherits from.</summary>
        public string ParentType { get; set; }
        /// <summary>One of SharePoint's own content types (its group is "_Hidden" or a built-in one, or it comes with the site).</summary>
        public bool IsBuiltIn { get; set; }
        public bool IsDocumentSet { get; set; }
        public bool IsFolder { get; set; }
        public bool IsForm { get; set; }
    }
}

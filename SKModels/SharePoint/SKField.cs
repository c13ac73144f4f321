using System;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A SharePoint column (of a list or a site).
    /// </summary>
    public class SKField
    {
        public Guid Id { get; set; }
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        public string FieldTypeAsString { get; set; }
        public bool Hidden { get; set; }
        /// <summary>The column's title as the site shows it.</summary>
        public string Title { get; set; }
        /// <summary>The group a site column is listed under.</summary>
        public string Group { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        /// <summary>The web (or list) the column was read from.</summary>
        public Uri Scope { get; set; }
        /// <summary>True for the columns SharePoint ships.</summary>
        public bool IsBuiltIn { get; set; }
        public bool EnforceUniqueValues { get; set; }
        /// <summary>Whether the column holds several values (multi-choice, multi-lookup, multi-user ...); null when not known.</summary>
        public bool? AllowMultipleValues { get; set; }
        /// <summary>The column's kind (Invalid when its type name names no kind).</summary>
        public FieldTypeKind FieldTypeKind { get; set; }
        /// <summary>The column's validation formula and message; null when it has none.</summary>
        public SKFieldValidationInfo ValidationInfo { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>
    /// One saved row of a column mapping: a column (its field in SourceField) and the columns
    /// mapped onto it (MappedColumn, or MappedColumns for a multi-value column, with their fields in MappedFields).
    /// </summary>
    public class PropertiesColumnMapping
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Type { get; set; }
        public string NodeType { get; set; }
        public bool IsMulti { get; set; }
        public bool IsUnique { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMapped { get; set; }
        public string MappedColumn { get; set; }
        public List<string> MappedColumns { get; set; }
        public List<SKField> MappedFields { get; set; }
        public SKField SourceField { get; set; }
    }
}

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A property of the content model (an aspect's or a type's): its qualified id, title and data type (d:text ...).</summary>
    public class Property
    {
        /// <summary>The qualified name, e.g. "cm:title".</summary>
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>The Alfresco data type, e.g. "d:text", "d:datetime".</summary>
        public string DataType { get; set; }
        public string DefaultValue { get; set; }
        public bool IsMultiValued { get; set; }
        /// <summary>The node type the property was read from (set by the caller).</summary>
        public string NodeType { get; set; }
    }
}

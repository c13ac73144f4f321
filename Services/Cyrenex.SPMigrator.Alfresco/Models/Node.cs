using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A node of the Alfresco repository: a folder, a file or a link, with its place and who made it.</summary>
    public class Node
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>cm:folder, cm:content, app:filelink, app:folderlink ...</summary>
        public string NodeType { get; set; }
        public bool IsFolder { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>The path of the folder holding the node.</summary>
        public Path Path { get; set; }
        public Node Parent { get; set; }
        public ContentInfo ContentInfo { get; set; }
        public UserInfo CreatedByUser { get; set; }
        public UserInfo ModifiedByUser { get; set; }
        public string CreatedAt { get; set; }
        public string ModifiedAt { get; set; }
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
        /// <summary>The node's aspects (cm:titled, cm:auditable ...), as the repository lists them.</summary>
        public List<string> AspectNames { get; set; }
        /// <summary>The properties the node's type and aspects define, when the repository sends them.</summary>
        public Definition Definition { get; set; }
        /// <summary>The type of the node it was listed under (set by the explorer).</summary>
        public string ParentNodeType { get; set; }

        /// <summary>
        /// The text of a property, found by its qualified name ("st:componentId") or by its local
        /// name ("componentId", case ignored); defaultValue when the node has no such property.
        /// </summary>
        public string GetFieldValue(string name, string defaultValue = null)
        {
            if (Properties == null || string.IsNullOrEmpty(name))
                return defaultValue;
            if (Properties.TryGetValue(name, out var value))
                return value?.ToString() ?? defaultValue;
            foreach (var property in Properties)
            {
                string local = property.Key.Substring(property.Key.IndexOf(':') + 1);
                if (string.Equals(local, name, System.StringComparison.OrdinalIgnoreCase))
                    return property.Value?.ToString() ?? defaultValue;
            }
            return defaultValue;
        }

        // Set while building an inventory or a migration.
        public bool IsShortCut { get; set; }
        public bool IsSelectedResource { get; set; }
        public string ItemPath { get; set; }
        public string ListItemPath { get; set; }
        public int ItemsCount { get; set; }
    }
}

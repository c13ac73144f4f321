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

        // Set while building an inventory or a migration.
        public bool IsShortCut { get; set; }
        public bool IsSelectedResource { get; set; }
        public string ItemPath { get; set; }
        public string ListItemPath { get; set; }
        public int ItemsCount { get; set; }
    }
}

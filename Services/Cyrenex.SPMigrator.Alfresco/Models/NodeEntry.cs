namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>The entry wrapping a node in a repository reply.</summary>
    public class NodeEntry
    {
        public Node Node { get; set; }
    }
}

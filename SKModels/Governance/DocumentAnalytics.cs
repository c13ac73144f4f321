using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A popular document or page: how often it was acted on (ActionCount) and by how many people
    /// (ActorCount).
    /// </summary>
    public class DocumentAnalytics
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string ItemUrl { get; set; }
        public DocumentWeb Web { get; set; }
        public long Size { get; set; }
        public int ActionCount { get; set; }
        public int ActorCount { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedDateTime { get; set; }
    }
}

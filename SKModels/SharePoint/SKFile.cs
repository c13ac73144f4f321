using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>The local copies of what one list item holds (its attachments), keyed by the item id.</summary>
    public class SKFile
    {
        public string ItemId { get; set; }
        public List<string> FileSystemFileUrls { get; set; } = new List<string>();
    }
}

using System;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A list item or document as the Security Manager and the document reports list it: where it sits and its file.</summary>
    public class SMItem : SMResource
    {
        public Guid ItemUniqueId { get; set; }
        public string ItemTitle { get; set; }
        public string ItemUrl { get; set; }
        public string FolderUrl { get; set; }
        public string WebTitle { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        /// <summary>The document's file (null for an item that is not a document).</summary>
        public SMFile File { get; set; }
        /// <summary>When the item last changed.</summary>
        public DateTime LastModifiedDateTime { get; set; }
    }
}

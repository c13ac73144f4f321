using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A SharePoint object of an explorer tree (site, web, list) as it is saved: the object, whether it was picked, and its loaded children.</summary>
    public class SPObjectNode
    {
        public Resource Resource { get; set; }
        public bool IsSelected { get; set; }
        public List<SPObjectNode> Children { get; set; }
    }
}

using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>A view of a list: its name and the internal names of the fields it shows.</summary>
    public class SKListViewDetail
    {
        /// <summary>The view's id, as the list's views name it.</summary>
        public string ViewId { get; set; }
        public string ViewName { get; set; }
        public List<string> ViewFields { get; set; } = new List<string>();
    }
}

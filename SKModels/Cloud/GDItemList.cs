using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The items of a Google Drive folder.</summary>
    public class GDItemList
    {
        public List<GDItem> Items { get; set; } = new List<GDItem>();
    }
}

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>Where batched reading of a large list stands: the next id to read from, and the highest id.</summary>
    public class SKListItemPosition
    {
        public int startId { get; set; }
        public int MaxIDInList { get; set; }
        /// <summary>The paging token of the last batch (null before the first).</summary>
        public string ListItemCollectionPosition { get; set; }
    }
}

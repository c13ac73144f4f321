namespace Cyrenex.SPMigrator.SKModels.Inventory
{
    /// <summary>Totals an inventory run adds up across the webs it walks.</summary>
    public class InventoryCommonModel
    {
        public int WebCount { get; set; }
        public int ListCount { get; set; }
        public int ItemCount { get; set; }
        public double Size { get; set; }
    }
}

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>Direction of an order-by row.</summary>
    public enum SortType
    {
        Ascending,
        Descending
    }
}

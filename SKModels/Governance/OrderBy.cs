namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>One ordering of a governance report's rows: a column and its direction.</summary>
    public class OrderBy
    {
        public OrderBy()
        {
        }

        public OrderBy(string columnName, SortOrder sortOrder)
        {
            ColumnName = columnName;
            SortOrder = sortOrder;
        }

        public string ColumnName { get; set; }
        public SortOrder SortOrder { get; set; }
    }
}

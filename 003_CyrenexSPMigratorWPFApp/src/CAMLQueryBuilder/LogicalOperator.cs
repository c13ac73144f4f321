namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// How a filter row joins the next one. QueryBuilder writes the name as the CAML element that
    /// wraps the two, so the names are the CAML elements.
    /// </summary>
    public enum LogicalOperator
    {
        And,
        Or
    }
}

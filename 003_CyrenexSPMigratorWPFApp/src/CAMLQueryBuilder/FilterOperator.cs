namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Comparison of a CAML filter row. QueryBuilder writes the name as the element of the Where
    /// clause, so each name is the CAML element it stands for.
    /// </summary>
    public enum FilterOperator
    {
        Eq,
        Neq,
        Gt,
        Geq,
        Lt,
        Leq,
        BeginsWith,
        Contains,
        IsNull,
        IsNotNull,
        In
    }
}

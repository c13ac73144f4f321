namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Comparison a view or query filter applies to a column. Names that mean the same
    /// comparison (eq, Equal, EqualTo; NotEqual; LargerThanOrEqual) are one value.
    /// </summary>
    public enum FilterOperator
    {
        Equals,
        eq = Equals,
        Equal = Equals,
        EqualTo = Equals,
        EqualsTo = Equals,
        NotEqualTo,
        NotEqual = NotEqualTo,
        NotEqualsTo = NotEqualTo,
        GreaterThan,
        GreaterThanorEqualTo,
        LargerThanOrEqual = GreaterThanorEqualTo,
        GreaterThanOrEqualsTo = GreaterThanorEqualTo,
        LessThan,
        LessThanorEqualTo,
        LessThanOrEqualsTo = LessThanorEqualTo,
        Contains,
        NotContains,
        BeginsWith,
        EndsWith,
        IsNull,
        IsNotNull,
        EqualToAny,
        EqualToAll,
        NotEqualToAny
    }
}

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
        IsEqualTo = Equals,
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
        Is_Null = IsNull,
        IsNotNull,
        Is_Not_Null = IsNotNull,
        EqualToAny,
        // A multi-select filter shows no operator: the row matches when its value is one of the picked ones.
        DisplayNoEquals = EqualToAny,
        EqualToAll,
        NotEqualToAny
    }
}

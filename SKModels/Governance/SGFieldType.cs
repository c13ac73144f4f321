namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// How a governance report column shows and filters its value. Names that mean one kind (Bool, Boolean, YesNo; Multichoice, MultiChoice) are one value.
    /// </summary>
    public enum SGFieldType
    {
        DateTime,
        Storage,
        NumberColor,
        YesNoColor,
        Users,
        Manual,
        Choice,
        MultiChoice,
        Computed,
        Number,
        Lookup,
        User,
        Label,
        RoundProgressBar,
        Date,
        Toggle,
        Yes_No,
        Size,
        DateOnly,
        Dropdown,
        MultiLineText,
        FileSize,
        Text,
        String,
        Decimal,
        Bool,
        Enum,
        Activity,
        RadioButton,
        Boolean = Bool,
        YesNo = Bool,
        Multichoice = MultiChoice
    }
}

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Kind of chart a governance widget draws.
    /// </summary>
    public enum ChartControlType
    {
        MultipleAxisXYScatter,
        VerticalBarC,
        LineC,
        PieC,
        Pie,
        Bar,
        Column,
        Spline,
        Area
    }
}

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
        Area,
        ChartButtonClick,
        ChartGrid,
        DefaultItemGridChartWidget,
        DocumentAnalyticsGridControl,
        GroupStatisticsWithHighestUsers,
        ListPropertiesGrid,
        OrphanedUsers,
        ResourcePermissionUsageGridChart,
        RoleAssignmentGridChartControl,
        SP0365SitesWithMostLastActivity,
        SP0365TeanantGrid,
        SPColumnGridChartControl,
        SPContentTypeChartControl,
        SPLIST,
        SiteGridChart,
        SmResourceGridChart,
        ViewData,
        Web,
        New,
        // The built-in widget kinds of the dashboard and analytics screens (AnalyticsBaseScreen builds each).
        Text, Flower, DetailText, Detail, Line, Grid1, Grid2, Grid3, Grid4, Wizard, StackedBar, PieChart,
        // A report card's "view all" listing (every item the card counts).
        AllItem
    }
}

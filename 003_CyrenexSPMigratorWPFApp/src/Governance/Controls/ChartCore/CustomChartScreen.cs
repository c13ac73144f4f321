/*
 * Chart wizard steps numbered 1 to 3, so default(CustomChartScreen), which is 0, names no step.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore
{
    public enum CustomChartScreen
    {
        WidgetType=1,
        WidgetDesign=2,
        Details=3
    }
}

using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    /// <summary>
    /// Past, future and custom ranges share one enum; Custom is 7, so presets inserted before
    /// it renumber it; None (no range picked) follows it.
    /// </summary>
    public enum GridViewTimeSpanFilter
    {
        [Description("Today")]
        Today,
        [Description("Tomorrow")]
        Tomorrow,
        [Description("Yesterday")]
        Yesterday,
        [Description("Last 7 Days")]
        LastSevenDays,
        [Description("Next 7 Days")]
        NextSevenDays,
        [Description("Last 30 Days")]
        LastThirtyDays,
        [Description("Next 30 days")]
        NextThirtyDays,
        [Description("Custom")]
        Custom,
        [Description("None")]
        None
    }
}

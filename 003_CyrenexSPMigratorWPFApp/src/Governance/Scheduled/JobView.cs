/*
 * Two job views with display text in Description attributes; Site is 0, the default.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    public enum JobView
    {
        [Description("Site View")]
        Site = 0,
        [Description("Schedule View")]
        Schedule = 1,
    }
}

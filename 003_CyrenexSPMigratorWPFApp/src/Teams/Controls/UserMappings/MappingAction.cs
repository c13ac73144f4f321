/*
 * Mapping actions with display text in Description attributes; None is 0 and shown as "-- None
 * --", followed by reset, Excel import and CSV export.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.UserMappings
{
    public enum MappingAction
    {
        [Description("-- None --")]
        None,

        [Description("Reset to Default")]
        ResetToDefault,

        [Description("Import from Excel")]
        ImportFromExcel,

        [Description("Export to CSV")]
        ExportToCSV
    }
}

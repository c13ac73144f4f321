/*
 * Report module control kinds: RadioButton (0), TextBox (1) and Button (2).
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public enum ReportModuleItemType
    {
        RadioButton,
        TextBox,
        Button
    }
}

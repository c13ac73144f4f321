/*
 * Tags a multi-select combo box entry as Button, CheckBox or Header; Button is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl
{
    public enum ComboBoxItemType
    {
        Button,
        CheckBox,
        Header
    }
}

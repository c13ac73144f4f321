/*
 * Values that say whether an item is shown as a button, a checkbox or a header.
 */
namespace Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl
{
    public enum ItemType
    {
        Button,
        CheckBox,
        Header,
    }
}

using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl
{
    /// <summary>
    /// Carries the Button entry of a <see cref="MultiSelectComboBox"/> that was clicked.
    /// </summary>
    public class ButtonItemClickEventArgs : RoutedEventArgs
    {
        public ButtonItemClickEventArgs(RoutedEvent routedEvent, object source, MultiSelectComboBoxItem item)
            : base(routedEvent, source)
        {
            Item = item;
        }

        public MultiSelectComboBoxItem Item { get; }
    }
}

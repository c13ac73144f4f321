/*
 * Binding converter between a flag and an element's visibility, in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyrenex.SPMigrator.WPF.App.Converters
{
    /// <summary>Shows an element while its flag is on, and collapses it otherwise.</summary>
    public class ConvertToLiveDataVisibilityCondition : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed true, null included, gives Collapsed rather than Hidden, so the
            // element also gives up its space in the layout.
            return value is bool flag && flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; Collapsed and Hidden both give false.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}

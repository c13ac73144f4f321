using System;
using System.Globalization;
using System.Windows.Data;

namespace Cyrenex.SPMigrator.WPF.App.Converter
{
    /// <summary>Names the group of a site grid's rows grouped by IsActive: "Active sites" or "Inactive sites".</summary>
    public class ActivInActiveConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isActive && isActive ? "Active sites" : "Inactive sites";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value as string, "Active sites", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}

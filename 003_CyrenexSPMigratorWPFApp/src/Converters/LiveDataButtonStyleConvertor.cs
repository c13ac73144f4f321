using System;
using System.Globalization;
using System.Windows.Data;

namespace Cyrenex.SPMigrator.WPF.App.Converters
{
    /// <summary>Enables a control while its flag (a drag or a live-data fetch in progress) is off.</summary>
    public class LiveDataButtonStyleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}

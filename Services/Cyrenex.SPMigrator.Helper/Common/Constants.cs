using System;
using System.Globalization;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// Shared conversions the screens import with `using static`.
    /// </summary>
    public static class Constants
    {
        /// <summary>The value as a whole number (an id read as text or number); 0 when it is none.</summary>
        public static int ConvertToInt32(this object value)
        {
            if (value == null || value is DBNull)
                return 0;
            if (value is int number)
                return number;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }
    }
}

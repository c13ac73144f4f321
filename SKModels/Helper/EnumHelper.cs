using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Helper
{
    /// <summary>
    /// Lists enum values and reads their display text.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Every value of T once, in declaration order; names that alias one value yield it once.
        /// </summary>
        public static IEnumerable<T> GetEnums<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct();
        }

        /// <summary>
        /// The [Description] text of the value's field, or the value's name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            if (value == null)
                return string.Empty;
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? name;
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cyrenex.SKGovernance.Services
{
    /// <summary>Governance helpers shared by the reports.</summary>
    public static class SGHelper
    {
        /// <summary>
        /// The name of T's property whose [Description] (the column name a chart axis or legend
        /// names, e.g. "User Name") is description, compared case-insensitively; null when none is.
        /// </summary>
        public static string GetPropertyByDescription<T>(string description)
        {
            if (string.IsNullOrEmpty(description))
                return null;
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => string.Equals(p.GetCustomAttribute<DescriptionAttribute>()?.Description, description, StringComparison.OrdinalIgnoreCase))?.Name;
        }
    }
}

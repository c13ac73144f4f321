using System;
using System.Globalization;
using System.Linq;

namespace Cyrenex.SPMigrator.Helper
{
    public static partial class SKHelper
    {
        /// <summary>
        /// The column name of an Alfresco property: its local part without the prefix the node
        /// type's properties share, first letter upper case. "cm:title" gives "Title";
        /// "dl:contactFirstName" of a dl:contact gives "FirstName"; "dl:todoDueDate" of a
        /// dl:todoList gives "DueDate" (the type's first word, "todo"). Null gives null.
        /// </summary>
        public static string SplitColumnName(string propertyName, string nodeType)
        {
            if (string.IsNullOrEmpty(propertyName))
                return propertyName;
            string local = propertyName.Substring(propertyName.IndexOf(':') + 1);
            string typeLocal = string.IsNullOrEmpty(nodeType) ? string.Empty : nodeType.Substring(nodeType.IndexOf(':') + 1);
            if (typeLocal.Length > 0)
            {
                // The type's first camel-case word ("todo" of "todoList") is tried after the whole name.
                string firstWord = new string(typeLocal.TakeWhile(c => !char.IsUpper(c)).ToArray());
                foreach (var prefix in new[] { typeLocal, firstWord })
                {
                    if (prefix.Length > 0 && local.Length > prefix.Length && local.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && char.IsUpper(local[prefix.Length]))
                    {
                        local = local.Substring(prefix.Length);
                        break;
                    }
                }
            }
            return local.Length == 0 ? local : char.ToUpper(local[0], CultureInfo.InvariantCulture) + local.Substring(1);
        }
    }
}

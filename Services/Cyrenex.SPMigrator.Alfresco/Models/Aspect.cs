using System.Collections.Generic;
using System.Globalization;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>An aspect of the content model (cm:titled, cm:auditable ...) with the properties it adds to a node.</summary>
    public class Aspect
    {
        /// <summary>The qualified name, e.g. "cm:titled".</summary>
        public string Id { get; set; }
        public string Title { get; set; }
        public List<Property> Properties { get; set; }

        /// <summary>The name shown for an aspect id: its local part, first letter upper case ("cm:titled" gives "Titled").</summary>
        public static string GetAspectName(string aspectId)
        {
            if (string.IsNullOrEmpty(aspectId))
                return aspectId;
            string local = aspectId.Substring(aspectId.IndexOf(':') + 1);
            return local.Length == 0 ? local : char.ToUpper(local[0], CultureInfo.InvariantCulture) + local.Substring(1);
        }
    }
}

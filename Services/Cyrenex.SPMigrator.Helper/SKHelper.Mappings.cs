using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Helper
{
    public static partial class SKHelper
    {
        /// <summary>
        /// Marks each mapping column required as the chosen content type says: a column is required
        /// when the content type holds a required column of the same internal name (case ignored).
        /// Columns the content type does not hold keep their own flag. Returns the same list.
        /// </summary>
        public static List<SKField> SetReqAttrForMappings(List<SKField> mappingFields, List<SKField> contentTypeFields)
        {
            if (mappingFields == null || contentTypeFields == null)
                return mappingFields;
            foreach (var field in mappingFields)
            {
                var ctField = contentTypeFields.FirstOrDefault(f => string.Equals(f.InternalName, field.InternalName, StringComparison.OrdinalIgnoreCase));
                if (ctField != null)
                    field.Required = ctField.Required;
            }
            return mappingFields;
        }
    }
}

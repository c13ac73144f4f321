using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>
    /// A column of a bulk metadata edit as a saved bulk edit template keeps it: the column and the
    /// value to set, with the enterprise keywords picked for it (null when the column has no keyword picker).
    /// </summary>
    public class BulkMedataColumnMappings
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public List<SKTaxKeyword> EnterPriseKeywords { get; set; }
    }
}

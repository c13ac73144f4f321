using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>A list-to-list column mapping as the mappings store saves it, under Key (the source and destination lists).</summary>
    public class SKColumnMapping
    {
        public string Key { get; set; }
        public List<PropertiesColumnMapping> SourceColumns { get; set; }
        public List<PropertiesColumnMapping> DestinationColumns { get; set; }
    }
}

using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>A file system property mapping as the mappings store saves it, under Key (the destination list): the file properties and the list's columns they map onto.</summary>
    public class SKFileSystemPropertyMapping
    {
        public string Key { get; set; }
        public List<string> SourceColumns { get; set; }
        public List<PropertiesColumnMapping> DestinationColumns { get; set; }
    }
}

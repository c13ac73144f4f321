using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>A content type and the bulk metadata edits of its columns, as a saved bulk edit template keeps them.</summary>
    public class SKContentTypeAndItsFields
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<BulkMedataColumnMappings> BulkMedataColumnMappings { get; set; }
    }
}

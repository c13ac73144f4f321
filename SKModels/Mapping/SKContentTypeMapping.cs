using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>A content type mapping as the mappings store saves it, under Key: the source rows and the destination list's content types.</summary>
    public class SKContentTypeMapping
    {
        public string Key { get; set; }
        public List<ContentTypeMapping> SourceContentTypes { get; set; }
        public List<VMContentType> DestContentType { get; set; }
    }
}

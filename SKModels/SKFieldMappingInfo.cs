using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A destination column and the source columns mapped to it.
    /// </summary>
    public class SKFieldMappingInfo
    {
        public SKField DestField { get; set; }
        public List<SKField> MappedSourceFields { get; set; } = new List<SKField>();
    }
}

using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The file system property mapping's answer to the screen named by ViewModelId: each
    /// destination column with the file properties mapped onto it.
    /// </summary>
    public class FileSystemColumnMappingMessage : MessageBase
    {
        public List<SKFieldMappingInfo> ColumnMappings { get; set; } = new List<SKFieldMappingInfo>();
    }
}

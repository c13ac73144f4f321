using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// A column mapping dialog's answer to the screen named by ViewModelId: each destination
    /// field with the source fields mapped onto it.
    /// </summary>
    public class ColumnMappingMessage : MessageBase
    {
        public List<SKFieldMappingInfo> ColumnMappings { get; set; } = new List<SKFieldMappingInfo>();
    }
}

using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// Saved settings of a content migration.
    /// </summary>
    public class ContentMigrationTemplate
    {
        /// <summary>Default value of each destination column (by internal name), used when the source gives none.</summary>
        public Dictionary<string, string> DefaultValues { get; set; } = new Dictionary<string, string>();
    }
}

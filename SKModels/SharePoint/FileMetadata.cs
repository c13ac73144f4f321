using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Metadata to write on a migrated file: column values, author/editor time stamps and moderation values.
    /// </summary>
    public class FileMetadata
    {
        public List<SKListItemFieldInfo> FieldValues { get; set; } = new List<SKListItemFieldInfo>();
        public List<SKListItemFieldInfo> AuthorTimeStamps { get; set; } = new List<SKListItemFieldInfo>();
        public List<SKListItemFieldInfo> ModerationValues { get; set; } = new List<SKListItemFieldInfo>();
    }
}

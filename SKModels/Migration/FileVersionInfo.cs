using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// One version of a source file and what its migration into the destination needs and produced.
    /// </summary>
    public class FileVersionInfo
    {
        /// <summary>Id of the source file (the same for all its versions).</summary>
        public string FileId { get; set; }
        public string FileUrl { get; set; }
        public string FileExtension { get; set; }
        public double FileVersion { get; set; }
        public int VersionNumber { get; set; }
        public string VersionComment { get; set; }
        public bool IsMajorVersion { get; set; }
        public bool IsFirstVersion { get; set; }
        public bool IsLastVersion { get; set; }
        public bool IsDeletedVersion { get; set; }
        /// <summary>The source item the version belongs to, as the source service returned it.</summary>
        public object Item { get; set; }
        public string SrcFileAbsoluteUrl { get; set; }
        public string DestFileAbsoluteUrl { get; set; }
        public string DestItemUrlFromList { get; set; }
        public int DestinationVersion { get; set; }
        public bool IsFileExistsInTarget { get; set; }
        public string ModifiedDateOfSrc { get; set; }
        public string ModifiedDateOfDest { get; set; }
        public DateTimeOffset? ModifieddAteInAlfresco { get; set; }
        public MigrateAction Action { get; set; }
        public List<SKListItemFieldInfo> FieldInfo { get; set; }
        public List<SKListItemFieldInfo> AuthorInfo { get; set; }
        public List<SKListItemFieldInfo> ModerationInfo { get; set; }
    }
}

using System;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A file, folder or drive as the file system explorers list it. The file details dialog shows
    /// every property but the icon, by reflection.
    /// </summary>
    public class FileInformation
    {
        public string Name { get; set; }
        public string NameWithoutExtension { get; set; }
        public string Extension { get; set; }
        /// <summary>Full path on disk.</summary>
        public string Path { get; set; }
        /// <summary>"File Folder", "System Folder", a drive type or the file's MIME type.</summary>
        public string Type { get; set; }
        /// <summary>Length in bytes, as text.</summary>
        public string Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>The folder this entry was listed in.</summary>
        public FileInformation Parent { get; set; }
        /// <summary>The explorer's icon; left out of JSON (a PowerShell script's items), as a bitmap's dispatcher can't be written.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ImageSource ImageSource { get; set; }
        /// <summary>Set when the entry (or a folder below it) could not be read; ErrorMessage says why.</summary>
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
    }
}

/*
 * Groups a library id, a folder URL and copy options for an import, with no validation.
 */
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    public class ImportAdditionalOptions
    {
        public string LibraryId { get; set; }
        public string FolderUrl { get; set; }
        public ImportCopyOptionsMessage ImportCopyOptions { get; set; }
    }
}

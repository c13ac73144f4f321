using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// Folder scope of a content migration's query: files and folders of every folder
    /// (RecursiveAll), or files only (Recursive). Neither keeps the query to the top folder.
    /// </summary>
    public class ContentMigrationQueryoptions : PropertyChangedBase
    {
        private bool allFilesAndFolders;
        private bool onlyFiles;

        public bool AllFilesAndFolders
        {
            get { return allFilesAndFolders; }
            set { allFilesAndFolders = value; NotifyOfPropertyChange(() => AllFilesAndFolders); }
        }

        public bool OnlyFiles
        {
            get { return onlyFiles; }
            set { onlyFiles = value; NotifyOfPropertyChange(() => OnlyFiles); }
        }
    }
}

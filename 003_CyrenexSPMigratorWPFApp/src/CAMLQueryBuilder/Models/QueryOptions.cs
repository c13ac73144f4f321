/*
 * Holds the query options the builder edits as a bindable model: replacing RowLimit or
 * ContentMigrationQueryoptions raises a change notification, while the boolean flags are plain
 * auto-properties.
 */
using Caliburn.Micro;
using System;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// The QueryOptions of a CAML query. A RowLimit of zero or less means no limit. The folder
    /// flags of FileAndFolderOptions are the older form of ContentMigrationQueryoptions.
    /// </summary>
    public class QueryOptions : PropertyChangedBase
    {
        private int rowLimit;
        /// <summary>
        /// Each QueryOptions starts with its own instance, so it is never null unless a caller
        /// assigns null.
        /// </summary>
        private ContentMigrationQueryoptions contentMigrationQueryoptions = new ContentMigrationQueryoptions();

        /// <summary>
        /// These flags raise no PropertyChanged, so a bound view does not see values set in code.
        /// </summary>
        public bool IncludeAttachmentUrls { get; set; }
        public bool IncludeAttachmentVersion { get; set; }
        public bool IncludeMandatoryColumns { get; set; }
        public bool UtcDate { get; set; }
        public bool ExpandUserField { get; set; }

        public int RowLimit
        {
            get { return rowLimit; }
            // No range check: a negative limit is stored as given, and every assignment notifies,
            // even an unchanged value.
            set { rowLimit = value; NotifyOfPropertyChange(() => RowLimit); }
        }

        /// <summary>
        /// Setting these flags does not change ContentMigrationQueryoptions; the two forms are
        /// stored separately.
        /// </summary>
        [Obsolete("Use ContentMigrationQueryoptions.")]
        public bool FileAndFolderOptions { get; set; }
        [Obsolete("Use ContentMigrationQueryoptions.AllFilesAndFolders.")]
        public bool QueryFilesAndFoldersInAllFolders { get; set; }
        [Obsolete("Use ContentMigrationQueryoptions.OnlyFiles.")]
        public bool QueryOnlyFilesInAllFolders { get; set; }
        [Obsolete("Use ContentMigrationQueryoptions.")]
        public bool QueryOnlyFoldersInAllFolders { get; set; }

        public ContentMigrationQueryoptions ContentMigrationQueryoptions
        {
            get { return contentMigrationQueryoptions; }
            set { contentMigrationQueryoptions = value; NotifyOfPropertyChange(() => ContentMigrationQueryoptions); }
        }
    }
}

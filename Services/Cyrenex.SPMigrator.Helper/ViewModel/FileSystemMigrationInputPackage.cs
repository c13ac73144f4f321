using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.ViewModel
{
    /// <summary>
    /// What a file system (Excel sheet) import dialog works on: the workbook and sheet picked as
    /// the source, and the target connection and list.
    /// </summary>
    public class FileSystemMigrationInputPackage
    {
        public string FilePath { get; set; }
        public string SheetName { get; set; }
        public Connection TargetConnection { get; set; }
        public Resource TargetList { get; set; }

        /// <summary>The site (web) of the target list.</summary>
        public string TargetSiteUrl => TargetList?.SiteUrl;
    }
}

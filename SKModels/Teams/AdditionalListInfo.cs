using System;

namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// One list of a SharePoint to Teams job, as the job's list copy options carry it: which list,
    /// the name it takes, and what it becomes.
    /// </summary>
    public class AdditionalListInfo
    {
        public Guid ListId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        /// <summary>The name the list takes at the destination.</summary>
        public string RenameAs { get; set; }
        public bool CanMigrateAttachment { get; set; }
        public int FilesCounts { get; set; }
        public SPListMigrateAs SPListMigrateAs { get; set; }
    }
}

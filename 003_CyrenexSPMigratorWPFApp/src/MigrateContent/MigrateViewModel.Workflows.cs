using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel
    {
        /// <summary>
        /// How the running workflow copy writes what it copies: Restore when it restores workflows from a
        /// backup, Add for a plain copy (set by MigrateWorkflow from its action).
        /// </summary>
        public SaveMode ContentCopyType { get; set; }
    }
}

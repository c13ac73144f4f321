using Cyrenex.SPMigrator.SKModels.PreMigration;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    /// <summary>
    /// What a pre- or post-migration check looks at: the pre-check option dialogs' answer, which
    /// the migration screen puts here before it starts the check.
    /// </summary>
    public partial class MigrationConfigPackage
    {
        public PreCheckConfiguration PreCheckConfiguration { get; set; }
    }
}

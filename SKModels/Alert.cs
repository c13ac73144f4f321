using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A migration alert rule of the Settings screen: a mail to ToAddress (copied to CCAddress)
    /// when a migration of one of MigrationTypes ends in Status. Modules is the names of those
    /// migration types as the rule list shows them.
    /// </summary>
    public class Alert
    {
        public string ID { get; set; }

        public string ToAddress { get; set; }

        public string CCAddress { get; set; }

        public string Modules { get; set; }

        public MigrationConclusion Status { get; set; }

        public List<MigrationModule> MigrationTypes { get; set; } = new List<MigrationModule>();

        public bool IsActive { get; set; }
    }
}

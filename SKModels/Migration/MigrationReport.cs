using System;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>The saved report of one migration run; its rows refer to it by Id.</summary>
    public class MigrationReport
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}

using System;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>Starts the progress bar for this many items.</summary>
    public class ProgressBarInitializer : EventArgs
    {
        public int TotalItems { get; set; }
    }
}

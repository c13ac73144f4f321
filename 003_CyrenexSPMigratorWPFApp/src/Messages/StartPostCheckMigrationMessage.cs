using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// The completion dialog of a screen (ViewModelId) asks it to check the run just finished
    /// (the post-migration check), from the same selection.
    /// </summary>
    public class StartPostCheckMigrationMessage
    {
        public Guid ViewModelId { get; set; }
    }
}

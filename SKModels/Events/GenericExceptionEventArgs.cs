using System;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>An action failed as a whole: the title and message the failure dialog shows the user.</summary>
    public class GenericExceptionEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}

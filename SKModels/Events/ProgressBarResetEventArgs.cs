using System;
using System.Windows;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>Resets the progress bar, showing or hiding it.</summary>
    public class ProgressBarResetEventArgs : EventArgs
    {
        public Visibility Visibility { get; set; }
    }
}

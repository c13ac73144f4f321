using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>Shows or hides the sign-in browser of a screen (ViewModelId).</summary>
    public class BrowserVisibilityMessage
    {
        public Guid ViewModelId { get; set; }
        public Visibility WebBrowserVisibility { get; set; }
    }
}

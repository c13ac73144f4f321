using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// A wizard step of a screen (ViewModelId) asks its host to move to another step: ScreenNumber is
    /// the host's screen value, or, with IsScreenNumberZigzag, a wizard step number the host maps to
    /// its screen; a ScreenName, when given, names the screen and wins over the number.
    /// </summary>
    public class NavigationMessage
    {
        public Guid ViewModelId { get; set; }
        public int ScreenNumber { get; set; }
        public bool IsScreenNumberZigzag { get; set; }
        public string ScreenName { get; set; }
    }
}

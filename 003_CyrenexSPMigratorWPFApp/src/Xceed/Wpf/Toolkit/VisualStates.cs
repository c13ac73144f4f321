/*
 * Names of two visual state groups and their states, busy status (Busy, Idle) and visibility
 * (Visible, Hidden), kept as constants so every caller uses the same strings.
 */
namespace Xceed.Wpf.Toolkit
{
    internal static class VisualStates
    {
        public const string GroupBusyStatus = "BusyStatusStates";
        public const string StateBusy = "Busy";
        public const string StateIdle = "Idle";
        public const string GroupVisibility = "VisibilityStates";
        public const string StateVisible = "Visible";
        public const string StateHidden = "Hidden";
    }
}

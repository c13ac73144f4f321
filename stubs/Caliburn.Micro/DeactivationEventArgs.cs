// Stand-in for Caliburn.Micro 3.x DeactivationEventArgs: whether the screen was closed as it was deactivated.
namespace Caliburn.Micro
{
    public class DeactivationEventArgs : System.EventArgs
    {
        public bool WasClosed { get; set; }
    }
}

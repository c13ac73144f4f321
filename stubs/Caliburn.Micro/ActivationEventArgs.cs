// Stand-in for Caliburn.Micro 3.x ActivationEventArgs: what Screen.Activated reports.
using System;

namespace Caliburn.Micro
{
    public class ActivationEventArgs : EventArgs
    {
    }
}

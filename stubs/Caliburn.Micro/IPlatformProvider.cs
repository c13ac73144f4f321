// Stand-in for Caliburn.Micro 3.x IPlatformProvider: how work reaches the UI thread of the platform.
using System;

namespace Caliburn.Micro
{
    public interface IPlatformProvider
    {
        void OnUIThread(Action action);
    }
}

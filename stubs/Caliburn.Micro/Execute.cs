// Stand-in for Caliburn.Micro 3.x Execute: runs an action on the UI thread, or inline when no platform is set.
using System;

namespace Caliburn.Micro
{
    public static class Execute
    {
        public static void OnUIThread(this Action action)
        {
            if (PlatformProvider.Current != null)
                PlatformProvider.Current.OnUIThread(action);
            else
                action();
        }
    }
}

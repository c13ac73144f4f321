// Stand-in for Caliburn.Micro 3.x ScreenExtensions: a child screen that follows its parent's activation.
using System;

namespace Caliburn.Micro
{
    public static class ScreenExtensions
    {
        /// <summary>
        /// Activates child now when parent is active, and again each time parent is activated.
        /// </summary>
        public static void ActivateWith(this IActivate child, IActivate parent)
        {
            if (parent.IsActive)
                child.Activate();

            if (parent is Screen parentScreen)
            {
                parentScreen.Activated += (sender, e) => child.Activate();
            }
        }
    }
}

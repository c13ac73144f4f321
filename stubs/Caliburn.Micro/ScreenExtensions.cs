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

        /// <summary>
        /// The child is activated with its parent and closed when the parent closes (a parent
        /// deactivated without closing leaves the child as it is).
        /// </summary>
        public static void ConductWith<TChild, TParent>(this TChild child, TParent parent)
            where TChild : IActivate, IDeactivate
            where TParent : IActivate, IDeactivate
        {
            child.ActivateWith(parent);
            if (parent is Screen parentScreen)
                parentScreen.Deactivated += (sender, e) =>
                {
                    if (e.WasClosed)
                        child.Deactivate(true);
                };
        }
    }
}

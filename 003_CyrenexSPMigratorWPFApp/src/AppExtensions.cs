using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Shortcuts the screens use to reach the program's container.
    /// </summary>
    public static class AppExtensions
    {
        /// <summary>
        /// A view model or service of type T from the container (through IoC, which the bootstrapper
        /// points at it); the screen asking is the owner of what it gets, e.g. a tab it opens.
        /// </summary>
        public static T GetInstance<T>(this object owner)
        {
            return IoC.Get<T>();
        }
    }
}

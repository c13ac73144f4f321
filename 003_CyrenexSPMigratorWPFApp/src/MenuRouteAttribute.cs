using Cyrenex.SPMigrator.WPF.App.Messages;
using System;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Names the home screen of a menu entry. Each route sits in the folder of its screen
    /// (e.g. Dashboard/DashboardMenuRoute.cs), so the route joins the build with that folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class MenuRouteAttribute : Attribute
    {
        public MenuRouteAttribute(MigratorMenu menu, Type homeScreen)
        {
            Menu = menu;
            HomeScreen = homeScreen;
        }

        public MigratorMenu Menu { get; }

        public Type HomeScreen { get; }
    }
}

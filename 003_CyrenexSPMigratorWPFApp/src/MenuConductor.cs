using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Handles the MigratorMenu the shell publishes (NavigateToView) and activates that entry's
    /// home screen in the shell. Each home screen is made once and kept, so its open tabs survive
    /// moving between entries.
    ///
    /// Routes (MenuRoute attributes, one file in each screen's folder; a folder still listed in
    /// NotYetBuilt.props leaves its entry unrouted, and the shell keeps the screen it shows):
    ///   Migration            -> MigrateContent.MigrationItemsViewModel       MigrateContent/MigrationMenuRoute.cs
    ///   SchedulingMigration  -> ScheduledMigration.ScheduledMigrationItemsViewModel (home tab: ScheduledHomeViewModel) ScheduledMigration/SchedulingMigrationMenuRoute.cs
    ///   SubscriptionMigration-> Teams.TeamsItemsViewModel                    Teams/SubscriptionMigrationMenuRoute.cs
    ///   Governance           -> Governance.ItemsViewModel                    Governance/GovernanceMenuRoute.cs
    ///   SecurityManager      -> SecurityManager.SiteMangementViewModel       SecurityManager/SecurityManagerMenuRoute.cs
    ///   Dashboard            -> Dashboard.DashboardViewModel                 Dashboard/DashboardMenuRoute.cs
    ///   CAMLQueryBuilder     -> CAMLQueryBuilder.ItemsViewModel              CAMLQueryBuilder/CAMLQueryBuilderMenuRoute.cs
    ///   Settings             -> Settings.MigrationAlertsViewModel            Settings/SettingsMenuRoute.cs
    ///   Reports, Notifications: the first commit holds no home screen for them yet.
    /// </summary>
    public class MenuConductor : IHandle<MigratorMenu>
    {
        private readonly LeftNavShellViewModel _shell;
        private readonly ILifetimeScope _scope;
        private readonly Dictionary<MigratorMenu, Type> _routes;
        private readonly Dictionary<MigratorMenu, Screen> _homeScreens = new Dictionary<MigratorMenu, Screen>();

        public MenuConductor(IEventAggregator eventAggregator, LeftNavShellViewModel shell, ILifetimeScope scope)
        {
            _shell = shell;
            _scope = scope;
            _routes = typeof(MenuConductor).Assembly.GetCustomAttributes<MenuRouteAttribute>()
                .ToDictionary(route => route.Menu, route => route.HomeScreen);
            eventAggregator.Subscribe(this);
        }

        public void Handle(MigratorMenu menu)
        {
            if (!_routes.TryGetValue(menu, out var homeScreenType))
                return;

            if (!_homeScreens.TryGetValue(menu, out var homeScreen))
            {
                homeScreen = (Screen)_scope.Resolve(homeScreenType);
                _homeScreens[menu] = homeScreen;
            }

            _shell.ActivateItem(homeScreen);
        }
    }
}

using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Dashboard;
using Cyrenex.SPMigrator.WPF.App.Messages;

[assembly: MenuRoute(MigratorMenu.Dashboard, typeof(DashboardViewModel))]

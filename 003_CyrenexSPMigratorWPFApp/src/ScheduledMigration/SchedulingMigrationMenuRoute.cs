using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;

[assembly: MenuRoute(MigratorMenu.SchedulingMigration, typeof(ScheduledMigrationItemsViewModel))]

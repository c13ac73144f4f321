using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;

// The Migration tab host; its first tab is MigrationHomeViewModel.
[assembly: MenuRoute(MigratorMenu.Migration, typeof(MigrationItemsViewModel))]

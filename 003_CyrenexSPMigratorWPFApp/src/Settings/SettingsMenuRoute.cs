using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Settings;

// The Settings entry's home: the migration alert rules, the one Settings screen the program holds.
[assembly: MenuRoute(MigratorMenu.Settings, typeof(MigrationAlertsViewModel))]

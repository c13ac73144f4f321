using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams;

// The Teams tab host; its first tab is TeamsHomeViewModel.
[assembly: MenuRoute(MigratorMenu.SubscriptionMigration, typeof(TeamsItemsViewModel))]

using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Governance;
using Cyrenex.SPMigrator.WPF.App.Messages;

// The Governance tab host; its first tab is the governance HomeViewModel.
[assembly: MenuRoute(MigratorMenu.Governance, typeof(ItemsViewModel))]

using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.Messages;

// The CAML query builder's tab host; its first tab is the CAML HomeViewModel, whose Start publishes
// StartCAMLQueryBuilderMessage for ItemsViewModel to open a designer tab. The shell's entry is
// enabled only when the licence holds the CAML package (LeftNavShellViewModel.IsCAMLEnabled).
[assembly: MenuRoute(MigratorMenu.CAMLQueryBuilder, typeof(ItemsViewModel))]

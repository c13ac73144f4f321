using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;

// SiteMangementView (site tree, permissions and manage panes) is the Security Manager screen; its
// view model is named after it.
[assembly: MenuRoute(MigratorMenu.SecurityManager, typeof(SiteMangementViewModel))]

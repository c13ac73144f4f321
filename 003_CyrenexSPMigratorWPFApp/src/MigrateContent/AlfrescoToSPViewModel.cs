/*
 * Supplies the Alfresco-to-SharePoint tab as a thin subclass of AlfrescoToSPContentViewModel. The
 * constructor passes every injected service straight to the base class, and the only behaviour
 * added here is a fixed tab title.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// The "Alfresco to SharePoint" tab the Alfresco home opens (OpenAlfrescoMigrationTabMessage with
    /// MigrationModule.Alfresco): the Alfresco content copy of AlfrescoToSPContentViewModel, shown in
    /// AlfrescoToSPView.
    /// </summary>
    public class AlfrescoToSPViewModel : AlfrescoToSPContentViewModel
    {
        public AlfrescoToSPViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase, IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager, IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, IAlfrescoConnectionManager alfrescoConnectionManager, ITemporaryAlfrescoConnectionManager temporaryAlfrescoConnectionManager)
            : base(scope, resourceExplorerBase, connectionsManager, temporaryConnectionManager, migrationHistoryManager, dialogManager, eventAggregator,
                  alfrescoConnectionManager, temporaryAlfrescoConnectionManager)
        {
        }

        public override string DisplayName
        {
            get { return "Alfresco to SharePoint"; }
            // Assignments are discarded, so the tab title stays fixed at the literal above no
            // matter what sets DisplayName.
            set { }
        }
    }
}

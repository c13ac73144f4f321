/*
 * Hosts the migration tabs. The constructor places the home tab first in Items; each Add method
 * resolves a view model through GetInstance and activates it as a new tab. The home view model
 * calls these Add methods from its licence-gated buttons, and an OpenAlfrescoMigrationTabMessage
 * can open the Alfresco to SharePoint tab directly.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Subscribes to six message types; the one whose handler appears below opens the Alfresco to
    /// SharePoint tab.
    /// </summary>
    public class MigrationItemsViewModel : BaseMigrationItemsViewModel,
        IHandle<NavigateToMessage>,
        IHandle<LicenseExpiredMessage>,
          IHandle<MigrationSessionReport>,
        IHandle<OpenCyrenexBroswerMessage>, 
        IHandle<ShowLicenseDialogMessage>, IHandle<OpenAlfrescoMigrationTabMessage>
    {
        public MigrationItemsViewModel(
            IEventAggregator eventAggregator,
            IMigrationHistoryManager migrationHistoryManager,
            IMetroDialogManager dialogManager)
            : base(eventAggregator, migrationHistoryManager,dialogManager)

        {
            // Tags this conductor as the Migrate module for its base class.
            ModuleType = ModuleType.Migrate;
            // Items.Add only places the home tab in the collection without activating it; it ends
            // up first because it is added before any Add method can run.
            Items.Add(this.GetInstance<MigrationHomeViewModel>());
        }

        public void AddItem()
        {
            // Each Add method follows this pattern: a view model is resolved through GetInstance
            // and handed to ActivateItem, which places it in Items and makes it the active tab.
            var viewModel = this.GetInstance<MigrateViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemImport()
        {
            var viewModel = this.GetInstance<ImportViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemExport()
        {
            var viewModel = this.GetInstance<ExportViewModel>();
            ActivateItem(viewModel);
        }

        public void AddSharePointToDatabase()
        {
            var viewModel = this.GetInstance<ExportToDatabaseViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemImportFromExcel()
        {
            var viewModel = this.GetInstance<ImportFromExcelViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemImportFromMetadataInExcel()
        {
            var viewModel = this.GetInstance<ImportFromMetadataExcelViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemContentMigration()
        {
            var viewModel = this.GetInstance<ContentMigrationViewModel>();
            ActivateItem(viewModel);
        }
        
        public void AddInfoPathFormMigration()
        {
            var viewModel = this.GetInstance<InfoPathFormMigrationViewModel>();
            ActivateItem(viewModel);
        }
        
        public void AddItemGoogleDriveImport()
        {
            var viewModel = this.GetInstance<ImportGoogleDriveViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemDropboxImport()
        {
            var viewModel = this.GetInstance<ImportDropboxViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemOneDriveImport()
        {
            var viewModel = this.GetInstance<ImportOneDriveViewModel>();
            ActivateItem(viewModel);
        }
        
        public void AddItemAlfresco()
        {
            // This opens the Alfresco home, not the migration itself; the Alfresco to SharePoint
            // tab comes from the message handler below.
            var viewModel = this.GetInstance<AlfrescoHomeViewModel>();
            ActivateItem(viewModel);
        }
        
        public void AddItemBoxImport()
        {
            var viewModel = this.GetInstance<ImportBoxViewModel>();
            ActivateItem(viewModel);
        }
        
        public void AddBulkEditView()
        {
            var viewModel = this.GetInstance<BulkEditMetadataViewModel>();
            ActivateItem(viewModel);
        }

        /// <summary>The Alfresco home's entry (MigrationModule.Alfresco) opens the Alfresco to SharePoint tab.</summary>
        public void Handle(OpenAlfrescoMigrationTabMessage message)
        {
            // The null-conditional check means a null message compares as not equal and does
            // nothing, and any module other than Alfresco is ignored as well.
            if (message?.MigrationTabItem == MigrationModule.Alfresco)
                ActivateItem(this.GetInstance<AlfrescoToSPViewModel>());
        }
    }
}

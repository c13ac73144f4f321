/*
 * Hosts a permission-level mapping editor inside a dialog, building it with an empty id and the
 * given source and destination providers and import flag. Construction starts loading default
 * permissions on a background thread, and any exception from that load is logged. Saving runs the
 * editor's Save on a background thread, then hands its mappings to Proceed.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionsMappingsDialog
{
    public class PermissionsMappingDialogViewModel : DialogBase
    {
        public PermissionsMappingDialogViewModel(IEventAggregator eventAggregator, ISPDataProvider srcContentFactory, ISPDataProvider destContentFactory, MigrationConfigPackage migrationConfig, bool isFromImport)
        {
            PermissionMappingDialogView = new PermissionLevelMappingsDialogViewModel(eventAggregator, id: Guid.Empty, srcContentFactory: srcContentFactory, destContentFactory: destContentFactory, migrationConfig: migrationConfig)
                                                    {
                                                        IsFromImport = isFromImport
                                                    };
            // Not awaited, so the constructor returns before the defaults finish loading.
            GetPermissions();
   
        }

        public PermissionLevelMappingsDialogViewModel PermissionMappingDialogView { get; set; }

        private async void GetPermissions()
        {
            try
            {
                await Task.Run(() => PermissionMappingDialogView.GetDefaultPermissions(false));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, String.Empty);
            }
        }

        public async void SaveMappings()
        {
            await Task.Run(() => PermissionMappingDialogView.Save());
            // Runs only after Save has finished, so the mappings passed on include what Save
            // produced.
            Proceed(PermissionMappingDialogView.PermissionLevelMappings);
        }
    }
}

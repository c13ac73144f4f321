/*
 * Hosts group creation and settings in a dialog by delegating everything to a nested
 * CreateGroupViewModel. The constructor passes its arguments straight through to that model,
 * adding this dialog so the nested model can call back into it. The optional site list, list-level
 * flag and SM resources are passed through unchanged. GetPermissions forwards to the nested model,
 * which exists as soon as construction finishes.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.GroupSettingsDialog
{
    public class GroupSettingsDialogViewModel : SecurityManagerDialogBase
    {
        
        private CreateGroupViewModel createGroupViewModel;
        public CreateGroupViewModel CreateGroupViewModel
        {
            get { return createGroupViewModel; }
            set { createGroupViewModel = value; NotifyOfPropertyChange(() => CreateGroupViewModel); }
        }

        public GroupSettingsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, List<SKMRoleAssignment> roleAssignments, Connection connection, Guid parentId, CreateGroupVMFrom createGroupVMOpenedFrom, List<Controls.ResourceNode> selectedSites = null, bool isListLevel = false, List<SMResource> smResources = null)
             : base(eventAggregator, migrationBaseFactory)
        {
            
            CreateGroupViewModel = new CreateGroupViewModel(MigrationBaseFactory, roleAssignments, connection, parentId, this, createGroupVMOpenedFrom, selectedSites, isListLevel, smResources);
        }

        /// <summary>
        /// This only awaits the nested model's loader, so any exception it throws reaches the
        /// caller unchanged.
        /// </summary>
        public async Task GetPermissions()
        {
            await CreateGroupViewModel.GetPermissions();
        }
    }
}

/*
 * Sets up the grant-permissions dialog by wrapping a single resource in a context object and
 * handing it to a nested GrantPermissionViewModel, which does the actual granting. The constructor
 * builds a one-element ResourceNode list from the given resource. It bundles that list with the
 * connection, parent id, site tree, origin and optional SM resources. The dialog passes itself in
 * the context so the nested model can call back into it, for example to close it. The view binds
 * to the nested model through a property that raises change notification.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CommonViews;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.GrantPermissionsDialog
{
    public class GrantPermissionsDialogViewModel : SecurityManagerDialogBase
    {
        

        private GrantPermissionViewModel grantPermissionViewModel;
        /// <summary>
        /// Assigning through this setter raises a change notification, so a bound view picks up the
        /// nested model when it is replaced.
        /// </summary>
        public GrantPermissionViewModel GrantPermissionViewModel
        {
            get { return grantPermissionViewModel; }
            set { grantPermissionViewModel = value;NotifyOfPropertyChange(()=> GrantPermissionViewModel); }
        }

        public GrantPermissionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Resource resource, Connection connection, Guid parentId, SiteTreeViewModel siteTreeViewModel, GrantPermissionVMFrom whereGrantPermissionVMFrom, bool isListLvl = false, List<SMResource> smResources = null)
            : base(eventAggregator, migrationBaseFactory)
        {
            GrantPermissionViewModel = null;

            // smResources defaults to null when the caller omits it and is copied into the context
            // unchanged, so the nested model must handle a null list.
            var vmContext = new GrantVMContext()
            {
                Resources = new List<ResourceNode>() { new ResourceNode(resource, null, false) },
                Connection = connection,
                ParentViewModelId = parentId,
                SiteTreeViewModel = siteTreeViewModel,
                DialogBase = this,// pass the instance of the dialog base(here its GrantPermissionDialogViewModel) to call the methods from grantpermissionview or in viewmodel like close method
                WhereGrantPermissionVMFrom = whereGrantPermissionVMFrom,
                SMResources = smResources
            };

            // isListLvl is forwarded by name. The property stays null, as set just above, until
            // this assignment completes.
            GrantPermissionViewModel = new GrantPermissionViewModel(MigrationBaseFactory, eventAggregator, vmContext, isListLvl:isListLvl);
           
        }
    }
}

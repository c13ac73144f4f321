/*
 * Bundles the values needed when granting permissions into one object that can be handed around as
 * a whole: resources, connection, parent view model id, dialog, site tree view model and several
 * flags. It has no logic, so unset properties stay null, false or Guid.Empty.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    public class GrantVMContext
    {
        public List<ResourceNode> Resources { get; set; }

        public Connection Connection { get; set; }

        public Guid ParentViewModelId { get; set; }

        public SecurityManagerDialogBase DialogBase { get; set; }

        public SiteTreeViewModel SiteTreeViewModel { get; set; }

        public GrantPermissionVMFrom WhereGrantPermissionVMFrom { get; set; }

        public bool IsQuickoption { get; set; }

        public  bool IsListLvl{ get; set; }

        public List<SMResource> SMResources { get; set; }

    }
}

/*
 * Supplies the wording and the selected-only flag for a dialog that confirms removing permissions.
 * The constructor picks the two option labels from the role assignments passed in: generic plural
 * text for several, or text naming the single assignment's site object otherwise. The view binds
 * to the labels and the flag through Caliburn-style change notification. StartRemovingPermissions
 * hands control to the base dialog's Proceed.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.QACheckPermissionDialog;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.RemoveCheckPermissionsDialog
{
    public class RemoveCheckPermissionsDialogViewModel : DialogBase
    {
        private string selectedSharePointObject;

        public string SelectedSharPointObject
        {
            get { return selectedSharePointObject; }
            set
            {
                selectedSharePointObject = value;
                NotifyOfPropertyChange(() => SelectedSharPointObject);
            }
        }

        private string selectedSharePointObjectandContents;

        public string SelectedSharePointObjectandContents
        {
            get { return selectedSharePointObjectandContents; }
            set
            {
                selectedSharePointObjectandContents = value;
                NotifyOfPropertyChange(() => SelectedSharePointObjectandContents);
            }
        }

        /// <summary>
        /// Starts true, so the flag is already set before the user makes any choice.
        /// </summary>
        private bool isPermissionSelectedOnly = true;

        public bool IsPermissionSelectedOnly
        {
            get { return isPermissionSelectedOnly; }
            set
            {
                isPermissionSelectedOnly = value;
                NotifyOfPropertyChange(() => IsPermissionSelectedOnly);
            }
        }

        public RemoveCheckPermissionsDialogViewModel(List<RoleAssignment> roleAssignments)
        {
            // More than one assignment gives fixed plural text. With exactly one, its SPSiteObject
            // value is placed into both sentences; if that value were "X", the first label would
            // read "Remove permissions on the selected X only".
            if (roleAssignments.Count > 1)
            {
                
                SelectedSharPointObject = "Remove permissions on the selected SharePoint objects only";
                SelectedSharePointObjectandContents = "Remove all permissions on the selected SharePoint objects and its contents";
            }
            else
            {
                SelectedSharPointObject = $"Remove permissions on the selected {roleAssignments.FirstOrDefault().SKMRoleAssignment.SPSiteObject} only";
                SelectedSharePointObjectandContents = $"Remove all permissions on the selected SharePoint {roleAssignments.FirstOrDefault().SKMRoleAssignment.SPSiteObject} and its contents";
            }
        }

        /// <summary>
        /// Calls Proceed with null for both arguments, so no sender or event data reaches the base
        /// dialog.
        /// </summary>
        public void StartRemovingPermissions()
        {
            Proceed(null, null);
        }
    }
}

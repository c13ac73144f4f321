/*
 * Wraps a SharePoint base permission with a selection flag, so a list can bind checkboxes to it
 * and raise change notifications.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog
{
    /// <summary>
    /// Each setter raises PropertyChanged for its own property, so the view refreshes when the
    /// value is replaced.
    /// </summary>
    public class BasePermissionInfo : PropertyChangedBase
    {
        private SKBasePermissionInfo permission;
        private bool isSelected;


        public SKBasePermissionInfo Permission
        {
            get { return permission; }
            set
            {
                permission = value;
                NotifyOfPropertyChange(() => Permission);
            }

        }
    
        /// <summary>
        /// Tracks whether this permission is ticked in the dialog, separately from the wrapped
        /// permission object.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
    }
}

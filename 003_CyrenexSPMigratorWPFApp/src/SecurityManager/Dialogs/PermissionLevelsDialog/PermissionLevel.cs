/*
 * Wraps an SMPermissionLevel with two bool flags for the permission levels dialog. Each setter
 * stores the new value and then raises Caliburn.Micro change notification, so bindings re-read the
 * property.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PermissionLevelsDialog
{
    public class PermissionLevel : PropertyChangedBase
    {
        private SMPermissionLevel permission;
        private bool isSelected;
        private bool isMenuButtonChecked;

        public SMPermissionLevel Permission
        {
            get { return permission; }
            set
            {
                permission = value;
                // The lambda gives the property name from the expression, so renaming the property
                // keeps the notification in step. There is no equality check, so assigning the
                // same value still notifies.
                NotifyOfPropertyChange(() => Permission);
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public bool IsMenuButtonChecked
        {
            get { return isMenuButtonChecked; }
            set
            {
                isMenuButtonChecked = value;
                NotifyOfPropertyChange(() => IsMenuButtonChecked);
            }
        }
    }
}

/*
 * Wraps an SMUser so a view can bind to it, adding selection state and a menu-button checked flag.
 * Each setter stores the value, then raises a change notification through Caliburn.Micro so bound
 * controls refresh.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ExternalUsersDialog
{
    public class ExternalUser : PropertyChangedBase
    {
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                // The lambda lets the notified name follow the property if it is renamed. The
                // event fires even when the new value equals the old one.
                NotifyOfPropertyChange(() => IsSelected);
            }
        }


        private SMUser smUser;
        public SMUser SMUser
        {
            get
            {
                return smUser;
            }
            set
            {
                // Only replacing the whole SMUser raises a notification here; changes inside the
                // SMUser do not.
                smUser = value;
                NotifyOfPropertyChange(() => SMUser);
            }
        }

        /// <summary>
        /// Starts unchecked, which is the same as the default for bool.
        /// </summary>
        private bool isMenuButtonChecked = false;
        public bool IsMenuButtonChecked
        {
            get
            {
                return isMenuButtonChecked;
            }
            set
            {
                isMenuButtonChecked = value;
                NotifyOfPropertyChange(() => IsMenuButtonChecked);
            }
        }
    }
}

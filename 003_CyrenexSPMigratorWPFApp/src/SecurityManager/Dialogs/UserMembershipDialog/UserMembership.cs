/*
 * Wraps one SMGroup and one SMUser as a bindable row with two UI flags, selection and menu-button
 * state. Each setter stores the value and then raises a change notification through
 * Caliburn.Micro's PropertyChangedBase, so bound views refresh.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;


namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserMembershipDialog
{
    public class UserMembership : PropertyChangedBase
    {
        SMGroup sMGroup;
        SMUser sMUser;
        bool isSelected;

        public SMGroup SMGroup
        {
            get
            {
                return sMGroup;
            }

            set
            {
                sMGroup = value;
                // Raised after the assignment, so handlers read the new value; it fires even when
                // the value is unchanged.
                NotifyOfPropertyChange(() => SMGroup);
            }
        }

        public SMUser SMUser
        {
            get
            {
                return sMUser;
            }

            set
            {
                sMUser = value;
                NotifyOfPropertyChange(() => SMUser);
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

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

        /// <summary>
        /// Starts false, so a new row shows its menu button unchecked.
        /// </summary>
        bool isMenuButtonChecked = false;

    }
}

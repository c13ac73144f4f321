/*
 * Wraps a security-manager group model with the selection and menu-toggle state a WPF group list
 * needs, raising a Caliburn.Micro change notification from each setter so bound controls refresh.
 */
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ManageGroupsDialog
{
    public class Group: PropertyChangedBase
    {
        #region Properties and Member Variables


        private SPMigrator.SKModels.SecurityManager.SMGroup sMGroup;

        public SPMigrator.SKModels.SecurityManager.SMGroup SMGroup
        {
            get { return sMGroup; }
            // There is no equality check, so assigning the same instance still raises the
            // notification and bindings re-read it.
            set { sMGroup = value; NotifyOfPropertyChange(() => SMGroup); }
        }

       private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }

        /// <summary>
        /// Starts unchecked, like IsSelected.
        /// </summary>
        private bool isMenuButtonChecked = false;
        public bool IsMenuButtonChecked
        {
            get { return isMenuButtonChecked; }
            set
            {
                isMenuButtonChecked = value;
                NotifyOfPropertyChange(() => IsMenuButtonChecked);
            }
        }

        #endregion Properties and Member Variables
    }
}

/*
 * Wraps one SMPrincipal with a checkbox flag so it can be shown as a selectable row, and both
 * setters raise Caliburn.Micro change notifications.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserActionsDialog
{
    public class UserActionItem : PropertyChangedBase
    {
        #region Properties
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The value is stored and notified even when it is unchanged, so assigning the
                // same value still raises a change event.
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        private SMPrincipal smPrincipal;

        public SMPrincipal SMPrincipal
        {
            get { return smPrincipal; }
            set
            {
                smPrincipal = value;
                NotifyOfPropertyChange(() => SMPrincipal);
            }
        }

        #endregion Properties
    }
}

/*
 * Pairs an SMUser with a selection flag for binding in a dialog list; each setter raises
 * Caliburn.Micro property-change notification so bound views refresh.
 */
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.DeadAccountDialog
{
    public class DeadAccount : PropertyChangedBase
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            // Raised on every assignment, even when the value is unchanged.
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }

        private SMUser smUser;
        public SMUser SMUser
        {
            get { return smUser; }
            set { smUser = value; NotifyOfPropertyChange(() => SMUser); }
        }
    }
}

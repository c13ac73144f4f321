/*
 * Wraps a Security Manager permission level with a selection flag, so a list can bind to it and
 * raise change notifications.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog
{
    /// <summary>
    /// Each setter raises PropertyChanged for its own property, so bound views refresh whenever a
    /// value is assigned.
    /// </summary>
    public class BaseSMPermissionLevel : PropertyChangedBase
    {
        private SMPermissionLevel sMPermissionLevel;
        private bool isSelected;


        public SMPermissionLevel SMPermissionLevel
        {
            get { return sMPermissionLevel; }
            set
            {
                sMPermissionLevel = value;
                NotifyOfPropertyChange(() => SMPermissionLevel);
            }

        }

        /// <summary>
        /// Tracks whether this permission level is ticked in the dialog, independent of the wrapped
        /// level.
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

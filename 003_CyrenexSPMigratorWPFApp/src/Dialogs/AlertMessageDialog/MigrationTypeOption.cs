/*
 * Holds one migration kind with a tick flag that raises change notifications, so a checkbox list
 * can edit which kinds an alert rule watches.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog
{
    /// <summary>One migration kind an alert rule may watch, ticked or not.</summary>
    public class MigrationTypeOption : PropertyChangedBase
    {
        private bool isSelected;

        public MigrationTypeOption(MigrationModule module, bool isSelected)
        {
            Module = module;
            // Set through the field so the starting state raises no change notice.
            this.isSelected = isSelected;
        }

        public MigrationModule Module { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }
    }
}

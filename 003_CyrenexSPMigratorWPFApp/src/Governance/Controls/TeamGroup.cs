/*
 * Pairs an MSGroup with a check flag for selection lists; IsChecked is stored in the field
 * isSelected, and both setters raise change notifications.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Governance.Teams;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class TeamGroup : PropertyChangedBase
    {
        bool isSelected;
        public bool IsChecked
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsChecked); }
        }

        MSGroup group;
        public MSGroup Group
        {
            get { return group; }
            set { group = value; NotifyOfPropertyChange(() => Group); }
        }
    }
}

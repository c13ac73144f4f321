/*
 * Wraps a Resource for selection lists, adding an IsSelected flag and a CanEnable flag that starts
 * true; each setter raises a property-change notification so bound controls update.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class SiteResource : PropertyChangedBase
    {
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }

        Resource resource;
        public Resource Resource
        {
            get { return resource; }
            set { resource = value; NotifyOfPropertyChange(() => Resource); }
        }

        bool canEnable = true;
        public bool CanEnable
        {
            get { return canEnable; }
            set { canEnable = value; NotifyOfPropertyChange(() => CanEnable); }
        }
    }
}

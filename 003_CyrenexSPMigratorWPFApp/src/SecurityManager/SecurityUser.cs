using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>A member of a SharePoint group as a row under its group on the groups tab; IsSelected marks it for removal.</summary>
    public class SecurityUser : PropertyChangedBase
    {
        private bool isSelected;

        public SecurityUser(SMUser user, SecurityGroup group)
        {
            User = user;
            Group = group;
        }

        public SMUser User { get; }

        public SecurityGroup Group { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
                // Remove is offered while any of the group's users is checked.
                if (Group?.rawUsers != null)
                    Group.CanRemove = Group.rawUsers.Exists(u => u.IsSelected);
            }
        }
    }
}

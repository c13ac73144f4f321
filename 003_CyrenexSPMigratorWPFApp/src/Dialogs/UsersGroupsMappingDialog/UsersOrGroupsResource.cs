using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.UsersGroupsMappingDialog
{
    /// <summary>
    /// A row of the user and group mapping lists. As a search result it is one user or group (Name,
    /// LoginName, Email, Type "User"/"Group"..., and the side it was dragged from); as a mapping row
    /// it pairs a source with a destination (SourceUserOrGroup/DestUserOrGroup, shown through the
    /// Mapped* names and icons). IsDefault marks the fixed rows (all unresolved users/groups, self
    /// chat); IsUnresolvedUser a source with no destination found.
    /// </summary>
    public class UsersOrGroupsResource : PropertyChangedBase
    {
        private const string UserImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User20.png";
        private const string GroupImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Group20.png";

        public UsersOrGroupsResource()
        {
        }

        /// <summary>
        /// Copies a user, a group or a saved mapping (whose source and destination are copied as rows
        /// of their own).
        /// </summary>
        public UsersOrGroupsResource(SKPeopleOrGroupInfo userOrGroup, bool isDefault = false)
        {
            if (userOrGroup == null)
                return;
            ID = userOrGroup.ID;
            Name = userOrGroup.Name;
            LoginName = userOrGroup.LoginName;
            Email = userOrGroup.Email;
            Type = userOrGroup.Type;
            TypeImage = ImageOf(userOrGroup.Type);
            SPSiteObject = userOrGroup.SPSiteObject;
            IsDefault = isDefault;
            if (userOrGroup.SourceUserOrGroup != null)
                SourceUserOrGroup = new UsersOrGroupsResource(userOrGroup.SourceUserOrGroup);
            if (userOrGroup.DestUserOrGroup != null)
                DestUserOrGroup = new UsersOrGroupsResource(userOrGroup.DestUserOrGroup);
            MappedSourceUserOrGroup = userOrGroup.MappedSourceUserOrGroup;
            MappedDestUserOrGroup = userOrGroup.MappedDestUserOrGroup;
            MappedSourceTypeImage = ImageOf(userOrGroup.SourceUserOrGroup?.Type);
            MappedDestTypeImage = ImageOf(userOrGroup.DestUserOrGroup?.Type);
            // A saved mapping whose source found no destination.
            IsUnresolvedUser = !isDefault && !string.IsNullOrEmpty(MappedSourceUserOrGroup) && string.IsNullOrEmpty(MappedDestUserOrGroup) && !userOrGroup.IsResolved;
        }

        private static string ImageOf(string type)
        {
            switch (type)
            {
                case "User":
                case "SecurityGroup":
                    return UserImage;
                case "SharePointGroup":
                case "Group":
                    return GroupImage;
                default:
                    return null;
            }
        }

        /// <summary>The site's id of the user or group (a SharePoint group is checked by it).</summary>
        public int ID { get; set; }
        public string Name { get; set; }

        public string LoginName { get; set; }

        public string Email { get; set; }

        public string Type { get; set; }

        public string TypeImage { get; set; }

        public SharePointSiteObject SPSiteObject { get; set; }

        /// <summary>The side (ExplorerPosition name) a search result was dragged from.</summary>
        public string DargFrom { get; set; }

        public bool IsDefault { get; set; }

        private bool isUnresolvedUser;
        public bool IsUnresolvedUser
        {
            get { return isUnresolvedUser; }
            set { isUnresolvedUser = value; NotifyOfPropertyChange(() => IsUnresolvedUser); }
        }

        private UsersOrGroupsResource sourceUserOrGroup;
        public UsersOrGroupsResource SourceUserOrGroup
        {
            get { return sourceUserOrGroup; }
            set { sourceUserOrGroup = value; NotifyOfPropertyChange(() => SourceUserOrGroup); }
        }

        private UsersOrGroupsResource destUserOrGroup;
        public UsersOrGroupsResource DestUserOrGroup
        {
            get { return destUserOrGroup; }
            set { destUserOrGroup = value; NotifyOfPropertyChange(() => DestUserOrGroup); }
        }

        private string mappedSourceUserOrGroup;
        public string MappedSourceUserOrGroup
        {
            get { return mappedSourceUserOrGroup; }
            set { mappedSourceUserOrGroup = value; NotifyOfPropertyChange(() => MappedSourceUserOrGroup); }
        }

        private string mappedDestUserOrGroup;
        public string MappedDestUserOrGroup
        {
            get { return mappedDestUserOrGroup; }
            set { mappedDestUserOrGroup = value; NotifyOfPropertyChange(() => MappedDestUserOrGroup); }
        }

        private string mappedSourceTypeImage;
        public string MappedSourceTypeImage
        {
            get { return mappedSourceTypeImage; }
            set { mappedSourceTypeImage = value; NotifyOfPropertyChange(() => MappedSourceTypeImage); }
        }

        private string mappedDestTypeImage;
        public string MappedDestTypeImage
        {
            get { return mappedDestTypeImage; }
            set { mappedDestTypeImage = value; NotifyOfPropertyChange(() => MappedDestTypeImage); }
        }
    }
}

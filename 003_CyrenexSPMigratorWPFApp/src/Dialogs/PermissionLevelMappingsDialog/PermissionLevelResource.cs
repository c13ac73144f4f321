using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog
{
    /// <summary>
    /// A row of the permission level mapping lists: a source level names the destination level it is
    /// mapped to (MappedPermission, and the destination row itself in MappedPermissionResource); a
    /// destination level is IsMapped while some source level points at it. Saved back as an
    /// SKPermission whose MappedPermissionLevel is DestUserOrGroup.
    /// </summary>
    public class PermissionLevelResource : PropertyChangedBase
    {
        public PermissionLevelResource()
        {
        }

        public PermissionLevelResource(SKPermission permission)
        {
            Name = permission.Name;
            Description = permission.Description;
            SPSiteObject = permission.SPSiteObject;
            MappedPermission = string.IsNullOrEmpty(permission.MappedPermissionLevel) ? null : permission.MappedPermissionLevel;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public SharePointSiteObject SPSiteObject { get; set; }

        private string mappedPermission;
        public string MappedPermission
        {
            get { return mappedPermission; }
            set { mappedPermission = value; NotifyOfPropertyChange(() => MappedPermission); NotifyOfPropertyChange(() => DestUserOrGroup); }
        }

        private PermissionLevelResource mappedPermissionResource;
        public PermissionLevelResource MappedPermissionResource
        {
            get { return mappedPermissionResource; }
            set { mappedPermissionResource = value; NotifyOfPropertyChange(() => MappedPermissionResource); }
        }

        private bool isMapped;
        public bool IsMapped
        {
            get { return isMapped; }
            set { isMapped = value; NotifyOfPropertyChange(() => IsMapped); }
        }

        /// <summary>The destination level's name, as the mapping is saved.</summary>
        public string DestUserOrGroup => MappedPermission;
    }
}

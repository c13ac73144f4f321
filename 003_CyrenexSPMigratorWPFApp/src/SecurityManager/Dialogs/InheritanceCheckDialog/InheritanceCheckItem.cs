using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.InheritanceCheckDialog
{
    /// <summary>
    /// One principal of the inheritance check: its levels on the site and on the parent, and where
    /// they differ (Common: the same on both; WRTParent: the parent gives what the site lacks;
    /// WRTChild: the site gives what the parent lacks).
    /// </summary>
    public class InheritanceCheckItem : PropertyChangedBase
    {
        public string PrincipalName { get; set; }
        public string LoginName { get; set; }
        public string SiteLevels { get; set; }
        public string ParentLevels { get; set; }
        public DifferentAccessLevel DifferentAccessLevel { get; set; }
    }
}

using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// The kind of a SharePoint permission level (its role type); the permission levels grid filters on it.
    /// </summary>
    public enum RoleType
    {
        [Description("None")]
        None,
        [Description("Guest")]
        Guest,
        [Description("Reader")]
        Reader,
        [Description("Contributor")]
        Contributor,
        [Description("Web Designer")]
        WebDesigner,
        [Description("Administrator")]
        Administrator,
        [Description("Editor")]
        Editor
    }
}

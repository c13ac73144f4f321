/*
 * Three access comparison kinds with values 0 to 2; Common is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.InheritanceCheckDialog
{
    public enum DifferentAccessLevel
    {
        Common,
        WRTParent,
        WRTChild
    }
}

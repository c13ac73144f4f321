/*
 * Four strength levels numbered 1 (Weak) to 4 (Strong), so 0 matches no member.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.EditShareLinksDialog
{
    public enum PasswordType
    {
        Weak=1,
        Fair=2,
        Good=3,
        Strong=4
    }
}

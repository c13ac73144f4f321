/*
 * Dialog outcomes; None is 0, so an unset result reads as None.
 */
namespace Cyrenex.SPMigrator.WPF.App.MetroDialogManager
{

    public enum MetroDialogResult
    {
        None,
        Ok,
        Cancel,
        Close
    }
}

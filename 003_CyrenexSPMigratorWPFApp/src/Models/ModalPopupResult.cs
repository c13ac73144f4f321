using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// Returns a dialog result together with two untyped data payloads to the caller.
    /// </summary>
    public class ModalPopupResult
    {
        public MetroDialogResult Result { get; set; }

        public object Data { get; set; }

        public object ExtraData { get; set; }
    }
}

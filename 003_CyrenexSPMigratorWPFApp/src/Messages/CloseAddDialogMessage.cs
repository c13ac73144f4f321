using Cyrenex.SPMigrator.Helper.Common;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// An in-screen dialog (settings, channel configuration ...) tells the screen that opened it
    /// (ViewModelId) that it closes. DialogType names the dialog's view model; IsClose is true when
    /// it was cancelled, false when its changes were accepted.
    /// </summary>
    public class CloseAddDialogMessage : MessageBase
    {
        public Type DialogType { get; set; }

        public bool IsClose { get; set; }

        public CloseAddDialogMessage(Guid viewModelId, Type dialogType, bool isClose = false)
        {
            ViewModelId = viewModelId;
            DialogType = dialogType;
            IsClose = isClose;
        }
    }
}

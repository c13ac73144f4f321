using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    /// <summary>
    /// An explorer of a Teams screen (ViewModelId) asks the screen to delete what is selected in the
    /// explorer at ExplorerPosition.
    /// </summary>
    public class OperationMessage : MessageBase
    {
        public ExplorerPosition ExplorerPosition { get; set; }
    }
}

using System;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// What the inventory options dialog answers on Ok for the screen ViewModelId: the name and URL
    /// rules the inventory checks the source against.
    /// </summary>
    public class StartInventoryMessage
    {
        public Guid ViewModelId { get; set; }
        public ImportCopyOptionsMessage ImportCopyOptionsMessage { get; set; }
    }
}

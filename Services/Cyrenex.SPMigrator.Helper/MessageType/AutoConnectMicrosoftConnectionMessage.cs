using System;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Helper.MessageType
{
    /// <summary>A Microsoft 365 account was signed in: the account pickers reload and the one of the screen (ViewModelId) selects it.</summary>
    public class AutoConnectMicrosoftConnectionMessage
    {
        public Guid ViewModelId { get; set; }
        public MicrosoftConnection MicrosoftConnection { get; set; }
    }
}

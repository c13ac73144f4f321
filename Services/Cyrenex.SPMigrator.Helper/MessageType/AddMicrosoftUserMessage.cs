using System;

namespace Cyrenex.SPMigrator.Helper.MessageType
{
    /// <summary>An account picker asks its screen (ViewModelId) for a new Microsoft 365 sign-in.</summary>
    public class AddMicrosoftUserMessage
    {
        public Guid ViewModelId { get; set; }
    }
}

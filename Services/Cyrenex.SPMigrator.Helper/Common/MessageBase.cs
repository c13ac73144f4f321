using System;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// Base of the messages screens publish to each other; ViewModelId names the screen (tab) a
    /// message is for or comes from, so handlers can ignore other tabs' messages.
    /// </summary>
    public class MessageBase
    {
        public Guid ViewModelId { get; set; }
    }
}

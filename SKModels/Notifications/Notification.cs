using System;

namespace Cyrenex.SPMigrator.SKModels.Notifications
{
    /// <summary>
    /// A notification kept in the program's notification history. Id is given when it is first
    /// saved; IsRead is set once its toast is seen.
    /// </summary>
    public class Notification
    {
        public Guid Id { get; set; }

        public bool IsRead { get; set; }
    }
}

using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Messages
{
    /// <summary>
    /// Message class for Notifying cancellation of process
    /// </summary>
    /// <seealso cref="MessageBase" />
    public class CancellationProgressMessage : MessageBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is cancellation in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cancellation in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancellationInProgress { get; set; }
    }

    /// <summary>
    /// Message class for display cancellation process completed
    /// </summary>
    /// <seealso cref="MessageBase" />
    public class CancellationCompletedMessage : MessageBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is cancellation completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cancellation completed; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancellationCompleted { get; set; }
    }
}

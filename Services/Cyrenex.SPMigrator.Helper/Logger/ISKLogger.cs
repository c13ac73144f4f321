using System;

namespace Cyrenex.SPMigrator.Helper.Logger
{
    /// <summary>
    /// Writes a migration's log: information, errors and exceptions with the context they were met in.
    /// </summary>
    public interface ISKLogger
    {
        void LogInfoMessage(string message);

        void LogError(string message);

        /// <summary>Logs the exception after the message that says where it happened.</summary>
        void LogException(Exception ex, string message = "");
    }
}

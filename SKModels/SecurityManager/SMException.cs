using System;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A Security Manager request that failed in a way the screen must act on: whether to tell the
    /// user (CanNotify) and whether the dialog may go on (CanProceed).
    /// </summary>
    public class SMException : Exception
    {
        public SMException(string message, bool canNotify = true, bool canProceed = false, Exception innerException = null)
            : base(message, innerException)
        {
            CanNotify = canNotify;
            CanProceed = canProceed;
        }

        public bool CanNotify { get; }

        public bool CanProceed { get; }
    }
}

/*
 * Pairs a security-manager resource with two integer counts, Count and Count1, which default to
 * zero and raise no notification.
 */
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class SMResourceItem
    {
        public SMResource SMResource
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }
        public int Count1
        {
            get;
            set;
        }
    }
}

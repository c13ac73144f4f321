/*
 * Pairs a security-manager user with an integer Count that defaults to zero and raises no
 * notification.
 */
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class SMUserItem
    {
        public SMUser SMUser
        {
            get;
            set;
        }
        public int Count
        {
            get;
            set;
        }
    }
}

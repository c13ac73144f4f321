/*
 * Pairs an SPListProperties object with an integer Count that defaults to zero; neither property
 * raises change notification.
 */
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class SPListPropertyItem
    {
        public SPListProperties SPListProperties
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

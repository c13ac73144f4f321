/*
 * An empty Caliburn.Micro Screen subclass; its constructor does nothing, so all behavior comes
 * from Screen.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class BaseControlScreen : Screen
    {
        public BaseControlScreen()
        {
           
        }
    }
}

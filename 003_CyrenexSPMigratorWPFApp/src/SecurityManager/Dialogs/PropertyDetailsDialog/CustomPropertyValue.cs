/*
 * Holds one label/value row for a details popup, plus an optional link that the row can open.
 */
using Autofac.Core;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PropertyDetailsDialog
{
    public class CustomPropertyValue
    {
        public string Property { get; set; }
        public string Value { get; set; }
        public string Url { get; set; }
    }
}

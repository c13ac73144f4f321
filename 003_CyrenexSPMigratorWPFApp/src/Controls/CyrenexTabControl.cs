using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// The tab strip of a section's tab host (an ItemsView): named Items, it shows the conductor's
    /// screens as tabs, each headed by its DisplayName, and the active one as the selected tab.
    /// </summary>
    public class CyrenexTabControl : TabControl
    {
        public CyrenexTabControl()
        {
            DisplayMemberPath = "DisplayName";
            ContentTemplate = CreateScreenTemplate();
        }

        /// <summary>A tab's content is its screen, whose view Caliburn finds through View.Model.</summary>
        private static DataTemplate CreateScreenTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentControl));
            content.SetBinding(Caliburn.Micro.View.ModelProperty, new System.Windows.Data.Binding());
            return new DataTemplate { VisualTree = content };
        }
    }
}

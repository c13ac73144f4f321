/*
 * Code-behind for a WPF view in the scheduled migration area; its constructor does no setup of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduledMigrationItemsView.xaml
    /// </summary>
    public partial class ScheduledMigrationItemsView
    {
        public ScheduledMigrationItemsView()
        {
        }

    }
}

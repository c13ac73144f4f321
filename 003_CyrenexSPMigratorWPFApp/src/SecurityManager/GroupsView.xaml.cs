/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to load its
 * XAML markup; it defines no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Caliburn.Micro;
using Xceed.Wpf.Toolkit;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public partial class GroupsView : UserControl
    {

        public GroupsView()
        {
            InitializeComponent();
        }
    }
}

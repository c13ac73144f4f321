/*
 * Code-behind for the SharePoint-to-Teams review view; it only loads the XAML layout and holds no
 * logic of its own, so everything it shows comes from bindings.
 */
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using AutoMapper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System.Linq.Expressions;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    /// <summary>
    /// Interaction logic for SPToTeamsReviewView.xaml
    /// </summary>
    public partial class SPToTeamsReviewView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the compiled XAML and wires its named elements, so it must run
        /// before any of them are used.
        /// </summary>
        public SPToTeamsReviewView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF settings user control whose only logic is the constructor calling
 * InitializeComponent. That call loads the elements defined in the paired XAML, where everything
 * the control shows is declared.
 */
using Autofac;
using Caliburn.Micro;
using DocumentFormat.OpenXml.Office2019.Drawing.Model3D;
using GongSolutions.Wpf.DragDrop.Utilities;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Turbo.Models;
using Cyrenex.SPMigrator.WPF.App.Settings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for SlackContentToTeamsSettingsView.xaml
    /// </summary>
    public partial class SlackContentToTeamsSettingsView : UserControl
    {
        public SlackContentToTeamsSettingsView()
        {
            // Until this runs, the control has no children and its named XAML elements are null.
            InitializeComponent();
        }
    }
}

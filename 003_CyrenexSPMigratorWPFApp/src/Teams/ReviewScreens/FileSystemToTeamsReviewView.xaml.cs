/*
 * Hosts the review step of a file-system-to-Teams migration wizard: a WPF view and a
 * Caliburn.Micro view model, bound by naming convention. The view model only keeps the action
 * button label and the next screen number. Its action publishes a navigation message that names
 * that screen and the parent view model's id. It also passes mouse-wheel scrolling from an inner
 * control up to the control's parent.
 */
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    /// Interaction logic for FileSystemToTeamsReviewView.xaml
    /// </summary>
    public partial class FileSystemToTeamsReviewView : UserControl
    {
        public FileSystemToTeamsReviewView()
        {
            InitializeComponent();
        }
    }

    public class FileSystemToTeamsReviewViewModel : BaseWidgetScreen
    {
        string btnName = "Start Migration";
        

        bool isFromSettings;
        /// <summary>
        /// Switching to settings mode also relabels the action button, so the same review screen
        /// can either save settings or start a migration.
        /// </summary>
        public bool IsFromSettings { get => isFromSettings; set { isFromSettings = value; BtnName = value ? "Save Settings" : "Start Migration"; NotifyOfPropertyChange(() => IsFromSettings); } }

        public string BtnName { get => btnName; set { btnName = value; NotifyOfPropertyChange(() => BtnName); } }

        public FileSystemToTeamsReviewViewModel(IEventAggregator eventAggregator,
            IMigrationBaseFactory migrationBaseFactory,
            Guid parentId,
            int nextScreenNumber,
            FileSystemGlobalSettingsViewModel globalSettingsViewModel,
            bool isContetentMigration = false
            ) : base(eventAggregator, migrationBaseFactory, parentId)
        {           
            // Only the next screen number is kept from the constructor arguments; the screen it
            // names is where the action button leads.
            NextScreenNumber = nextScreenNumber;            
        }

        /// <summary>
        /// Re-raises the wheel event on the sender's parent so that an outer scroll area scrolls
        /// instead of the inner control swallowing the wheel.
        /// </summary>
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // Marking the original event handled keeps the inner control from also scrolling,
                // and the handled check keeps an event from being forwarded twice.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                // The sender must be a Control, or the cast throws; the parent must be a
                // UIElement, or it is null here.
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Navigation is a synchronous publish on the calling thread, and the parent id tells
        /// listeners which wizard should move to the next screen.
        /// </summary>
        public void StartTeamMigratinAsync()
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });           
        }
    }
}

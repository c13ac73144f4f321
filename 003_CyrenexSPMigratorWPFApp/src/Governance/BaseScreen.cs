using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// The base of the governance screens: the event aggregator they publish and handle messages
    /// through (each screen subscribes itself when it handles any), and the busy flag their views
    /// show a progress ring for while a fetch runs.
    /// </summary>
    public class BaseScreen : Screen
    {
        private bool _isBusy;

        public BaseScreen()
        {
        }

        public BaseScreen(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public IEventAggregator EventAggregator { get; set; }

        /// <summary>Shows the screen's dialogs (the wizards' error and information popups).</summary>
        public IMetroDialogManager DialogManager { get; set; }

        /// <summary>This screen's id: the messages meant for it (navigation, closing its dialogs) carry it.</summary>
        public Guid ViewModelId { get; } = Guid.NewGuid();

        /// <summary>The screen that opened this one (the id its close messages carry).</summary>
        public Guid ParentViewModelId { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
    }
}

using Caliburn.Micro;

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

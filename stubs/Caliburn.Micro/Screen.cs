// Stand-in for Caliburn.Micro 3.x Screen: a view model with a display name that is initialized once,
// then activated and deactivated by its conductor.
namespace Caliburn.Micro
{
    public class Screen : PropertyChangedBase, IScreen
    {
        private string displayName;
        private bool isActive;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyOfPropertyChange(nameof(DisplayName)); }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        public bool IsInitialized { get; private set; }

        public event System.EventHandler<ActivationEventArgs> Activated;

        void IActivate.Activate()
        {
            if (IsActive)
                return;

            var wasInitialized = false;
            if (!IsInitialized)
            {
                IsInitialized = wasInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
            Activated?.Invoke(this, new ActivationEventArgs { WasInitialized = wasInitialized });
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !close)
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}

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

        public event System.EventHandler<DeactivationEventArgs> Deactivated;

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
            Deactivated?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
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

        /// <summary>Called once the view bound to this view model is loaded (ViewModelBinder.Bind).</summary>
        protected virtual void OnViewLoaded(object view)
        {
        }

        internal void RaiseViewLoaded(object view)
        {
            OnViewLoaded(view);
        }
    }
}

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

        void IActivate.Activate()
        {
            if (IsActive)
                return;

            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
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

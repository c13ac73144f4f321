// Stand-in for Caliburn.Micro 3.x Screen: a view model with a display name that is initialized once,
// then activated and deactivated by its conductor. As Caliburn's ViewAware it keeps (weakly, per context)
// the views bound to it.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public class Screen : PropertyChangedBase, IScreen, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, WeakReference> views = new Dictionary<object, WeakReference>();
        private string displayName;
        private bool isActive;
        private bool isInitialized;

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

        public event System.EventHandler<ActivationEventArgs> Activated;

        public event System.EventHandler<DeactivationEventArgs> Deactivated;

        void IActivate.Activate()
        {
            if (IsActive)
                return;

            if (!isInitialized)
            {
                isInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
            Activated?.Invoke(this, new ActivationEventArgs());
        }

        void IDeactivate.Deactivate(bool close)
        {
            // Unlike Caliburn, where an inactive screen closes only if it was initialized, this
            // stub runs OnDeactivate and raises Deactivated on any close. It also keeps the
            // attached views afterwards, which Caliburn clears on close.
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

        public virtual void AttachView(object view, object context = null)
        {
            views[context ?? DefaultContext] = new WeakReference(view);
        }

        public virtual object GetView(object context = null)
        {
            return views.TryGetValue(context ?? DefaultContext, out var view) ? view.Target : null;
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

// Stand-in for Caliburn.Micro 3.x Conductor<T>: holds one active item; activating another item
// deactivates the current one, and the item follows the conductor's own activation.
namespace Caliburn.Micro
{
    public partial class Conductor<T> : Screen where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && ReferenceEquals(item, activeItem))
            {
                if (IsActive)
                    (item as IActivate)?.Activate();
                return;
            }

            (activeItem as IDeactivate)?.Deactivate(false);
            // The old item is only deactivated, not closed, and no CanClose check runs; Caliburn's
            // Conductor<T> checks CanClose and then closes it.
            activeItem = item;
            if (IsActive)
                (item as IActivate)?.Activate();
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !ReferenceEquals(item, activeItem))
                return;

            (item as IDeactivate)?.Deactivate(close);
            if (close)
            {
                activeItem = null;
                NotifyOfPropertyChange(nameof(ActiveItem));
            }
        }

        protected override void OnActivate()
        {
            (activeItem as IActivate)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (activeItem as IDeactivate)?.Deactivate(close);
        }
    }
}

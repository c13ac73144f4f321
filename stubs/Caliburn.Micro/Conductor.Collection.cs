// Stand-in for Caliburn.Micro 3.x Conductor<T>.Collection.OneActive: a conductor holding many
// items (tabs) of which one is active; closing the active item activates a neighbour.
using System.Linq;

namespace Caliburn.Micro
{
    public partial class Conductor<T>
    {
        public static class Collection
        {
            public class OneActive : Screen
            {
                private T activeItem;

                public OneActive()
                {
                    Items.CollectionChanged += (s, e) =>
                    {
                        // Removing the active item straight from Items activates the first
                        // remaining item here; Caliburn.Micro's own handler does not activate
                        // another item on such a removal.
                        if (e.OldItems == null)
                            return;
                        foreach (var old in e.OldItems.OfType<T>())
                            if (ReferenceEquals(old, activeItem))
                                ActivateItem(Items.FirstOrDefault());
                    };
                }

                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public T ActiveItem
                {
                    get { return activeItem; }
                    set { ActivateItem(value); }
                }

                /// <summary>Adds the item when new and makes it the active one.</summary>
                public virtual void ActivateItem(T item)
                {
                    if (item == null)
                        return;
                    if (ReferenceEquals(item, activeItem))
                    {
                        if (IsActive)
                            (item as IActivate)?.Activate();
                        return;
                    }

                    (activeItem as IDeactivate)?.Deactivate(false);
                    if (!Items.Contains(item))
                        Items.Add(item);
                    activeItem = item;
                    if (IsActive)
                        (item as IActivate)?.Activate();
                    NotifyOfPropertyChange(nameof(ActiveItem));
                }

                /// <summary>Deactivates the item; closing it removes it and activates the item before it.</summary>
                public virtual void DeactivateItem(T item, bool close)
                {
                    // Closing happens at once here, whereas Caliburn.Micro first asks the item's
                    // CanClose guard and leaves the item open if it refuses.
                    if (item == null)
                        return;
                    (item as IDeactivate)?.Deactivate(close);
                    if (!close)
                        return;

                    int index = Items.IndexOf(item);
                    bool wasActive = ReferenceEquals(item, activeItem);
                    if (wasActive)
                        activeItem = null;
                    Items.Remove(item);
                    if (wasActive)
                    {
                        var next = Items.Count == 0 ? null : Items[System.Math.Max(0, System.Math.Min(index - 1, Items.Count - 1))];
                        if (next != null)
                            ActivateItem(next);
                        else
                            NotifyOfPropertyChange(nameof(ActiveItem));
                    }
                }

                protected override void OnActivate()
                {
                    if (activeItem == null && Items.Count > 0)
                        ActivateItem(Items[0]);
                    else
                        (activeItem as IActivate)?.Activate();
                }

                protected override void OnDeactivate(bool close)
                {
                    if (close)
                        foreach (var item in Items.ToList())
                            (item as IDeactivate)?.Deactivate(true);
                    else
                        (activeItem as IDeactivate)?.Deactivate(false);
                }
            }
        }
    }
}

// Stand-in for System.Windows.Interactivity.Behavior: a piece of behaviour attached to one element.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        private DependencyObject associatedObject;

        protected DependencyObject AssociatedObjectBase => associatedObject;

        /// <summary>Attaches to the element: remembers it and runs OnAttached.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject)) return;
            if (associatedObject != null) throw new InvalidOperationException("The behavior is already attached to another element.");
            associatedObject = dependencyObject;
            OnAttached();
        }

        /// <summary>Runs OnDetaching and forgets the element.</summary>
        public void Detach()
        {
            if (associatedObject == null) return;
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}

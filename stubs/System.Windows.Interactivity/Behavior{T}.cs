// Stand-in for System.Windows.Interactivity.Behavior<T>: a behaviour typed to the element it attaches to.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AssociatedObjectBase;
    }
}
